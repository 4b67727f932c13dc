using System.Reflection;

namespace Esir.Tests.Core;

/// <summary>
/// An interface implementation that answers the named methods with the given functions and throws
/// for any other call, so a test states exactly which services a path touches.
/// </summary>
public class Fake<T> : DispatchProxy where T : class
{
    private Dictionary<string, Func<object?[], object?>> _Answers = new();

    public static T With(params (string Method, Func<object?[], object?> Answer)[] answers)
    {
        var proxy = Create<T, Fake<T>>();
        ((Fake<T>)(object)proxy)._Answers = answers.ToDictionary(a => a.Method, a => a.Answer);
        return proxy;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args) =>
        _Answers.TryGetValue(method!.Name, out var answer) ? answer(args ?? []) : throw new NotSupportedException(typeof(T).Name + "." + method.Name);
}
