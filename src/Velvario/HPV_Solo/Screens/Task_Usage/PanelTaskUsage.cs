using AlveTra;

namespace Velvario.HPV_Solo.Screens.Task_Usage
{
    /// <summary>
    /// A panel with painting features for the Task Usage Screen
    /// </summary>
    public class PanelTaskUsage : AlveTra.PseudoInteractions.Panel
    {
        /// <summary>
        /// The object that deals with the actual generation of the task usage table
        /// </summary>
        public TaskUsageGen taskUsage;

        /// <summary>
        /// Paints the Task Usage Table
        /// </summary>
        public override void OnPaint(PaintEventArgs e)
        {
            if (taskUsage != null)
                taskUsage.Draw(e.Graphics);
            base.OnPaint(e);
        }
    }
}
