/// <summary>How AiController.TryResolveVariant uses a variant list: Base only finds the matching name,
/// Return applies it with the dependency letter, Done applies names plain.</summary>
internal enum VariantMode { Base, Return, Done }
