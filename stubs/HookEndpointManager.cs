// A small working replacement for MonoMod's HookEndpointManager, which isn't served here. Harmony
// does the detour; a hook's first parameter is a delegate to the original, or to the hook added
// before it. Only instance methods that return nothing are hooked, as the plug-in does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
        private static readonly Dictionary<MethodBase, List<Delegate>> hooksByMethod = new Dictionary<MethodBase, List<Delegate>>();

        [ThreadStatic]
        private static MethodBase callingOriginal;

        public static void Add(MethodBase method, Delegate hook)
        {
            if (!hooksByMethod.TryGetValue(method, out List<Delegate> hooks))
            {
                hooksByMethod[method] = hooks = new List<Delegate>();
                // Unlike MonoMod, whose Remove undoes the detour, this Harmony patch stays once
                // applied; when no hooks are left, Prefix lets the original run.
                harmony.Patch(method, new HarmonyMethod(typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic)));
            }
            hooks.Add(hook);
        }

        public static void Remove(MethodBase method, Delegate hook)
        {
            if (hooksByMethod.TryGetValue(method, out List<Delegate> hooks))
            {
                hooks.Remove(hook);
            }
        }

        private static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args)
        {
            if (callingOriginal == __originalMethod)
            {
                callingOriginal = null;
                return true;
            }
            List<Delegate> hooks = hooksByMethod[__originalMethod];
            if (hooks.Count == 0)
            {
                return true;
            }
            CallHook(__originalMethod, hooks.ToArray(), hooks.Count - 1, __args.Prepend(__instance).ToArray());
            return false;
        }

        private static void CallHook(MethodBase method, Delegate[] hooks, int index, object[] args)
        {
            if (index < 0)
            {
                callingOriginal = method;
                method.Invoke(args[0], BindingFlags.DoNotWrapExceptions, null, args.Skip(1).ToArray(), null);
                return;
            }
            MethodInfo invoke = hooks[index].GetType().GetMethod("Invoke");
            Type origType = invoke.GetParameters()[0].ParameterType;
            ParameterExpression[] origParameters = origType.GetMethod("Invoke").GetParameters()
                .Select(parameter => Expression.Parameter(parameter.ParameterType))
                .ToArray();
            Action<object[]> next = nextArgs => CallHook(method, hooks, index - 1, nextArgs);
            Delegate orig = Expression.Lambda(origType,
                Expression.Invoke(Expression.Constant(next),
                    Expression.NewArrayInit(typeof(object), origParameters.Select(parameter => Expression.Convert(parameter, typeof(object))))),
                origParameters).Compile();
            invoke.Invoke(hooks[index], BindingFlags.DoNotWrapExceptions, null, args.Prepend(orig).ToArray(), null);
        }
    }
}
