// Stand-in for the obfuscator's runtime that held seven method bodies of 001 (MessageHub.SendIdentity,
// SendRequestFrame, SendStart, SendStop; DashboardViewModel.UpdateSettings; CodeEntryWindow.ProcessFocusText
// and Submit). The hidden bodies are not in the repository, so they cannot run: every call throws.
using System;
using System.Reflection;

namespace Configuration
{
    internal static class Invoker
    {
        public static object Invoke(int id, object target, object instance, object[] args)
        {
            throw new NotSupportedException("Hidden method body " + id + " is not in the repository and cannot run.");
        }

        public static object dna(int id, MethodBase method, object instance, object[] args)
        {
            throw new NotSupportedException("Hidden method body " + id + (method != null ? " (" + method.Name + ")" : string.Empty) + " is not in the repository and cannot run.");
        }
    }
}
