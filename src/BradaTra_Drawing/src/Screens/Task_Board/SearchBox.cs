using AlveTra.Drawables;
using AlveTra.Screens;
using Velvario.MPPPCL.Input;

namespace Velvario.HPV_Solo.src.Screens.Task_Board
{
    public class SearchBox : UserControl
    {
        public SearchBox() { }
    }
}
