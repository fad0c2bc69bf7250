// Stand-in for the maker's project-file library Velvario.MPPPCL: the project options the grid reads (risk field, task status method).
namespace Velvario.MPPPCL.Mpp
{
    public partial class MPPFile
    {
        public RiskManagement RiskManagement = new RiskManagement();
        public ProjectTaskStatusMethod ProjectTaskStatusMethod = new ProjectTaskStatusMethod();
    }

    /// <summary>
    /// The project's risk option: a custom field that holds each task's risk level.
    /// </summary>
    public class RiskManagement
    {
        public bool Enabled;
        /// <summary>The custom field of the risk levels; -1 when the project has none.</summary>
        public int RiskFieldId = -1;

        /// <summary>The risk levels, lowest first, a project has before it defines its own.</summary>
        public string[] GetDefaultRiskLevels()
        {
            return new[] { "Low", "Medium", "High" };
        }
    }

    /// <summary>
    /// How a task's status indicator is worked out: by default from its schedule; optionally also from its deadline and a maximum cost field.
    /// </summary>
    public class ProjectTaskStatusMethod
    {
        public bool IsDeadlineAndMaxCostAsTaskMethod;
        public int MaxCostCustomFieldId = (int)kMPP_Field.Cost;
    }
}
