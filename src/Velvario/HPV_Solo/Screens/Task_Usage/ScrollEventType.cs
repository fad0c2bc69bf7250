/*
 * Holds one shared integer value; instances carry no state.
 */
namespace Velvario.HPV_Solo.Screens.Task_Usage
{
    class ScrollEventType
    {
        public ScrollEventType()
        {

        }
        /// <summary>
        /// Static and writable, so any assignment changes it everywhere.
        /// </summary>
        public static int ThumbPosition = 4;
    }
}
