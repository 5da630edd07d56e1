/*
 * Processor architectures numbered from 1, so the default 0 matches no member.
 */
namespace Selratia.Agent.Domain.Enums
{
    public enum Architecture
    {
        x64 = 1,

        x86 = 2
    }
}
