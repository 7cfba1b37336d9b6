/// <summary>Stadium kind: 2D court picture or the 3D stadium ("[3dEngine]Stadium3d").</summary>
internal enum ViewKind
{
	bdk = 0,
	bdl = 1
}
