using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Welrafen.Tests;

// Reaches the forms' own controls and handlers, as a click would.
internal static class FormAccess
{
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    public static T Field<T>(object form, string name) => (T)form.GetType().GetField(name, Private)!.GetValue(form)!;

    public static object? Call(object form, string method, params object[] args) => form.GetType().GetMethod(method, Private)!.Invoke(form, args);

    // Off the UI loop, so that a failure (which opens a MessageBox there) fails the test instead of blocking it.
    public static void CallAndWait(object form, string method, params object[] args)
    {
        SynchronizationContext.SetSynchronizationContext(null);
        var task = (Task)Call(form, method, args)!;
        Assert.True(task.Wait(TimeSpan.FromSeconds(20)));
    }
}
