/*
 * Names the five execution states a simulator run can be in.
 */
namespace MiniRisc_IDE.Simulator
{
    enum RunningStates
    { 
        Running,
        Breaked,
        Stepping,
        Resetting,
        Stopping
    }
}
