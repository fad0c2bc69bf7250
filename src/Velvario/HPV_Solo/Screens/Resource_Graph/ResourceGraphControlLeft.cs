using AlveTra.ResourceGraph;

namespace Velvario.HPV_Solo.Screens.Resource_Graph
{
    /// <summary>
    /// The left side of the resource graph: the resource's name, the legend and the units scale
    /// </summary>
    public class ResourceGraphControlLeft : ResourceGraphControl
    {
        public ResourceGraphControlLeft() : base(true)
        {
        }
    }
}
