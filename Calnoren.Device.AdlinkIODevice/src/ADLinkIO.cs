/// <summary>
/// Parameterless callback signature declared at file scope, outside any namespace.
/// </summary>
public delegate void CallbackDelegate();
