/*
 * Abstract column button that keeps its overridden members abstract, with a static factory hook
 * that builds an instance for a given grid control and column.
 */
using System;


namespace AlveTra.GridControl
{
    public abstract class TaskUpdateEditableButton : TColumnButtonBase
    {
        public static Func<GridControl, TColumn, TaskUpdateEditableButton> BuildTaskUpdateEditableButton;

        public abstract override bool ButtonVisible { get; set; }


        public abstract override int FieldType { get; set; }

        public abstract override void SetNewPosition(int x, int y, int w, int h);

        public abstract override void Dispose();
    }
}
