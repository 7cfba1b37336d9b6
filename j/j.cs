using System;

namespace j {
  // Marks classes that must not be used for fake code.
  [AttributeUsage(AttributeTargets.Class)]
  public class DoNotUseClassForFakeCodeAttribute : Attribute {};

  // Marks code elements whose names must not be changed.
  [AttributeUsage(AttributeTargets.All)]
  public class DoNotRenameAttribute : Attribute {};

  // Marks classes that must not be obfuscated.
  [AttributeUsage(AttributeTargets.Class)]
  public class DoNotObfuscateClassAttribute : Attribute {};

  // Marks classes and methods whose bodies must not be obfuscated.
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
  public class DoNotObfuscateMethodBodyAttribute : Attribute {};

  // Marks classes that must not be made undecompilable.
  [AttributeUsage(AttributeTargets.Class)]
  public class DoNotMakeClassUnDecompileAbleAttribute : Attribute { };
} // namespace j
