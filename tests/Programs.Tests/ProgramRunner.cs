using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Programs.Tests
{
    /// <summary>Calls a program's own Main as its start command does.</summary>
    internal static class ProgramRunner
    {
        public static object RunMain(string assemblyName, string typeName, params string[] args)
        {
            Type program = Assembly.Load(assemblyName).GetType(typeName, true);
            MethodInfo main = program.GetMethod("Main", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                return main.Invoke(null, new object[] { args });
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
