/*
 * Marks fields and methods that InjectionUtility resolves, assigns or calls.
 */
using System;

using JetBrains.Annotations;

namespace Norvatia.DI
{
    [MeansImplicitUse(ImplicitUseKindFlags.Assign)]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method)]
    public class InjectAttribute : Attribute
    {
    }
}
