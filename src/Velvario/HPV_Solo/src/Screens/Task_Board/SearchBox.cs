/*
 * Declares SearchBox, a UserControl subclass with only an empty constructor.
 */
using AlveTra.Screens;

namespace Velvario.HPV_Solo.src.Screens.Task_Board
{
    public class SearchBox : UserControl
    {
        public SearchBox() { }
    }
}
