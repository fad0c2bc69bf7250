using AlveTra.ResourceGraph;

namespace Velvario.HPV_Solo.Screens.Resource_Graph
{
    /// <summary>
    /// The right side of the resource graph: the timescale, the units bars and the peak units row
    /// </summary>
    public class ResourceGraphControlRight : ResourceGraphControl
    {
        public ResourceGraphControlRight() : base(false)
        {
        }
    }
}
