/*
 * Eight status values numbered 0 to 7: None, three Full states, then four Eval states. None is
 * zero, so an unassigned status reads as None.
 */
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    internal enum InstallerStatus
    {
        [Obfuscation(Exclude = true)]
        None = 0,
        [Obfuscation(Exclude = true)]
        FullRun = 1,
        [Obfuscation(Exclude = true)]
        FullDebug = 2,
        [Obfuscation(Exclude = true)]
        FullLimitedDebug = 3,
        [Obfuscation(Exclude = true)]
        EvalRun = 4,
        [Obfuscation(Exclude = true)]
        EvalDebug = 5,
        [Obfuscation(Exclude = true)]
        EvalExpired = 6,
        [Obfuscation(Exclude = true)]
        EvalNotInstall = 7,
    }
}
