// A strike binding: the button pressed and the stick direction with it (Axe: -1, 0 or 1; 2 for the
// button alone in AiController.ButtonAxisMappings' last entry).
internal class ButtonMapping
{
	internal int Button;
	internal int Axe;
}
