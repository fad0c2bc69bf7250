using System;
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.support.CopyPasteCutDelete;
using Velvario.MPPPCL.support.Fill;
using Xunit;

namespace Tests
{
    public class EditingTests
    {
        static readonly DateTime Monday = new DateTime(2024, 1, 8, 8, 0, 0);

        static MPPFile Project(out Task a, out Task b, out Task c)
        {
            MPPFile file = new MPPFile();
            file.ProjectHeader.StartDate = Monday;
            a = file.AddTaskAtEnd();
            b = file.AddTaskAtEnd();
            c = file.AddTaskAtEnd();
            a.SetField(14, "A");
            b.SetField(47, "1");
            return file;
        }

        [Fact]
        public void DurationEditMovesTheFinishAndTheSuccessors()
        {
            MPPFile file = Project(out Task a, out Task b, out Task c);
            Assert.True(a.SetField(29, "3d", true));
            Assert.Equal(Monday.AddDays(2).AddHours(9), a.Finish);
            Assert.Equal(Monday.AddDays(3), b.Start);
            c.SetField(47, "1SS+1d");
            Assert.Equal(Monday.AddDays(1), c.Start);
            Assert.True(a.Critical.Bool && b.Critical.Bool && !c.Critical.Bool);
            Assert.Equal("2 days", c.GetTaskFieldText(22, 255, file.Lang));
            Assert.Equal(b.Finish, file.ProjectTask.Finish);
        }

        [Fact]
        public void RowsIndentIntoASummaryThatRollsUpAndOutdentTakesTheFollowingTasks()
        {
            MPPFile file = Project(out Task a, out Task b, out Task c);
            ViewData sheet = file.Views["Task Sheet"];
            sheet.Fill(file, sheet.Name);
            Task s = sheet.InsertTask(sheet.GetVisibleTasks().IndexOf(a));
            Assert.Equal(1, s.ID);
            Assert.True(sheet.IndentTasks(new List<Task> { a, b }, 1));
            Assert.True(s.Summary.Bool);
            Assert.Equal(new[] { a, b }, s.ChildTasks);
            Assert.Equal(a.Start, s.Start);
            Assert.Equal(b.Finish, s.Finish);
            Assert.True(sheet.OutdentTasks(new List<Task> { a }, 1));
            Assert.Same(a, b.ParentTask);
            sheet.DeleteTask(sheet.GetVisibleTasks().IndexOf(a));
            Assert.Equal(new[] { file.ProjectTask, s, c }, file.AllTasks.Cast<Task>());
            Assert.Equal(2, c.ID);
            Assert.DoesNotContain(b, sheet.GetAllTasks().Cast<object>());
        }

        [Fact]
        public void PredecessorTextRoundTripsAndBadValuesAreRefused()
        {
            MPPFile file = Project(out Task a, out Task b, out Task c);
            c.SetField(47, "1FS+1d;2ss");
            Assert.Equal("1FS+1d,2SS", c.GetTaskFieldText(47, 255, file.Lang));
            Assert.Equal("2,3FS+1d", a.GetTaskFieldText(48, 255, file.Lang));
            MPPPredecessorsException e = Assert.Throws<MPPPredecessorsException>(() => a.SetField(47, "3", true));
            Assert.Equal("The link to task 3 would make a loop of links (a circular relationship).", e.GetPredecessorExceptionMessage(file.Lang));
            Assert.Throws<MPPPredecessorsException>(() => a.SetField(47, "9", true));
            Assert.Equal("", a.GetTaskFieldText(47, 255, file.Lang));
            Assert.False(a.SetField(32, "150%", true));
        }

        [Fact]
        public void PasteAndFillPutValuesWhereTheSelectionSays()
        {
            MPPFile file = Project(out Task a, out Task b, out Task c);
            a.SetField(29, "2d");
            ViewData sheet = file.Views["Task Sheet"];
            sheet.Fill(file, sheet.Name);
            int rows = sheet.GetAllTasks().Count + 2, ra = sheet.GetAllTasks().IndexOf(a);
            BitMatrix copy = new BitMatrix(rows, sheet.Table.Columns.Count);
            copy.Set(ra, 2, true);
            copy.Set(ra, 3, true);
            ClipboardData data = CopyPasteManager.CopyForSelection(sheet, copy);
            Assert.Equal("A\t2 days" + Environment.NewLine, data.UnicodeText);
            BitMatrix to = new BitMatrix(rows, sheet.Table.Columns.Count);
            to.Set(rows - 2, 2, true);
            CopyPasteManager.PasteForSelection(sheet, to, data);
            Task pasted = (Task)file.AllTasks[4];
            Assert.Equal("A", pasted.Name);
            Assert.Equal(2, pasted.Duration.Duration);

            FillManager.FillForSelection(sheet, new List<object> { a }, new List<object> { b, c }, new List<int> { 29 }, FillType.Fill, Guid.NewGuid(), true);
            Assert.Equal(2, c.Duration.Duration);
            Assert.Equal(b.Start.Date.AddDays(1).AddHours(9), b.Finish);
            copy.Set(ra + 1, 4, true);
            Assert.Throws<SelectionException>(() => DeleteManager.DeteleForSelection(sheet, copy));
        }

        [Fact]
        public void UndoRestoresAChangeAndRedoMakesItAgain()
        {
            MPPFile file = Project(out Task a, out Task b, out Task c);
            DateTime finish = b.Finish;
            a.SetField(29, "5d");
            Assert.NotEqual(finish, b.Finish.Date);
            Assert.True(file.undoManager.Undo());
            Assert.Equal(1, a.Duration.Duration);
            Assert.Equal(finish, b.Finish);
            Assert.True(file.undoManager.Redo());
            Assert.Equal(5, a.Duration.Duration);
        }

        [Fact]
        public void PercentCompleteAndBoardColumnMoveTogether()
        {
            MPPFile file = Project(out Task a, out Task b, out Task c);
            a.SetField(32, "100%", true);
            Assert.Equal(file.BoardColumns[file.BoardColumns.Count - 1], a.BoardStatus);
            a.SetField(32, "40%", true);
            Assert.Null(a.BoardStatus.PercentComplete);
            a.SetField(32, "0%", true);
            Assert.Equal(file.BoardColumns[0], a.BoardStatus);
        }
    }
}
