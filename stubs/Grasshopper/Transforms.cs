// Stand-in for Grasshopper's Grasshopper.Kernel.Types.Transforms namespace: the files import it
// but call nothing in it.
namespace Grasshopper.Kernel.Types.Transforms
{
    internal static class Namespace { }
}
