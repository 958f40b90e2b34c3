/*
 * Abstract base whose Execute method each command class overrides as its entry point.
 */
namespace LanvoRo.Commands;

public abstract class ICadCommand
{
    public abstract void Execute();
}
