// Stand-in for AGX Dynamics' native constraint handles: no solver runs behind them.
namespace agx
{
    public class Prismatic
    {
    }

    public class Hinge
    {
    }
}
