using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using Xunit;

// The tests share nothing: each program run gets its own process-like state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs a test body in a fresh copy of the program's assemblies, as a new process would: the
    /// scripts' singletons and static events, GUI_Global's modal stack and the engine's clock all
    /// start anew. The body must capture nothing.
    /// </summary>
    public static class Sandbox
    {
        private static readonly string[] s_OwnAssemblies = { "UnityEngine", "SLCL", "Assembly-CSharp", "Player", "Tests" };

        public static void Run(Action body)
        {
            Context context = new Context();
            Type type = context.LoadFromAssemblyName(typeof(Sandbox).Assembly.GetName()).GetType(body.Method.DeclaringType.FullName);
            MethodInfo method = type.GetMethod(body.Method.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type, true), null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private sealed class Context : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                return s_OwnAssemblies.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
            }
        }
    }
}
