using System;
using System.Linq;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using Xunit;

namespace Tests
{
    public class ModelTests
    {
        static readonly DateTime Monday = new DateTime(2024, 1, 8, 8, 0, 0);

        /// <summary>Builds a project the way the views do: AddTaskAtEnd and SetField.</summary>
        static MPPFile Project(out Task design, out Task build)
        {
            MPPFile file = new MPPFile();
            file.ProjectHeader.StartDate = Monday;
            design = file.AddTaskAtEnd();
            build = file.AddTaskAtEnd();
            Assert.True(design.SetField(14, "Design", true));
            Assert.True(design.SetField(29, "3d", true));
            design.SetField(49, "Ann;Bob[50%]");
            build.SetField(35, Monday.AddDays(3).ToString());
            build.SetField(47, "1");
            return file;
        }

        [Fact]
        public void FieldTextOfEachKind()
        {
            MPPFile file = Project(out Task design, out Task build);
            Lang lang = file.Lang;
            Assert.Equal("Design", design.GetTaskFieldText(14, 255, lang));
            Assert.Equal("1/8/24", design.GetTaskFieldText(35, 1, lang));
            Assert.Equal("Wed 1/10/24", design.GetTaskFieldText(36, 10, lang));
            Assert.Equal("3 days", design.GetTaskFieldText(29, 255, lang));
            Assert.Equal("36 hrs", design.GetTaskFieldText(0, 255, lang));
            Assert.Equal("$0.00", design.GetTaskFieldText(5, 255, lang));
            Assert.Equal("0%", design.GetTaskFieldText(32, 255, lang));
            Assert.Equal("No", design.GetTaskFieldText(24, 255, lang));
            Assert.Equal("Ann;Bob[50%]", design.GetTaskFieldText(49, 255, lang));
            Assert.Equal("1", build.GetTaskFieldText(47, 255, lang));
            Assert.Equal("2", design.GetTaskFieldText(48, 255, lang));
            Assert.Equal("As Soon As Possible", design.GetTaskFieldText(17, 255, lang));

            Resource bob = file.getResourceByName("Bob");
            Assert.Equal("Bob", bob.GetResourceFieldText(1, 255, lang));
            Assert.Equal("100%", bob.GetResourceFieldText(4, 255, lang));
            ResourceAssignment a = bob.ResourceAssignments[0];
            Assert.Equal("Bob", a.GetAssignmentFieldText(14, a, ClassType.Task, 255, lang));
            Assert.Equal("Design", a.GetAssignmentFieldText(1, a, ClassType.Resource, 255, lang));
            Assert.Equal("12 hrs", a.GetAssignmentFieldText(0, a, ClassType.Task, 255, lang));
        }

        [Fact]
        public void FieldValuesAreCheckedAndSummariesRollUp()
        {
            MPPFile file = Project(out Task design, out Task build);
            Assert.False(design.SetField(29, "soon", true));
            Assert.False(file.IsFieldCorrect(ClassType.Task, 35, "not a date"));
            Assert.False(file.IsFieldCorrect(ClassType.Task, 32, "150"));
            Assert.True(file.IsFieldCorrect(ClassType.Task, 29, "2w"));
            Assert.False(MPPFile.IsFieldEditable(ClassType.Task, 14, design, ScreenTypes.Gantt, false));

            build.SetField(85, "2");
            Assert.True(design.Summary.Bool);
            Assert.Same(design, build.ParentTask);
            Assert.Equal(build.Finish, design.Finish);
            Assert.False(MPPFile.IsFieldEditable(ClassType.Task, 29, design, ScreenTypes.Gantt, true));
            Assert.Equal("1.1", build.GetTaskFieldText(90, 255, file.Lang));
        }

        [Fact]
        public void CalendarWorkingTimeArithmetic()
        {
            MPXCalendar cal = new MPPFile().GetProjectCalendar();
            DateTime friday = Monday.AddDays(4);
            Assert.Equal(Monday.AddDays(7).AddHours(9), cal.AddWork(friday, 960));
            Assert.Equal(960, cal.GetWork(friday, Monday.AddDays(7).AddHours(9)));
            Assert.Equal(Monday.AddDays(7), cal.getNextWorkingDate(friday.AddHours(9)));
            Assert.False(cal.isWorkingRange(friday.AddDays(1), friday.AddDays(2)));
            Assert.True(cal.isWorkingRange(Monday.AddHours(3.5), Monday.AddHours(5.5)));
            Assert.Equal(0.5, cal.getDistance(Monday, Monday.AddHours(5)), 6);

            cal.Exceptions.Add(new MPXCalendar.CalendarException { From = Monday, To = Monday });
            Assert.False(cal.isWorkingDate(Monday));
            Assert.Equal(Monday.AddDays(1), cal.getNextWorkingDate(Monday));
        }

        [Fact]
        public void WorkPerDayOverTheWorkingDays()
        {
            MPPFile file = Project(out Task design, out Task build);
            build.SetField(35, Monday.AddDays(4).ToString());
            build.SetField(29, "2d");
            build.SetField(49, "Ann");
            ResourceAssignment a = build.ResourceAssignments[0];
            Assert.Equal(new[] { 12, 15 }, a.TPDList.Select(t => t.Start.Day).ToArray());
            Assert.Equal(16, a.TPDList.GetDurationForInterval(Monday, Monday.AddDays(14), false).Duration);
            Assert.Equal(4, a.TPDList.GetDurationForInterval(Monday.AddDays(7), Monday.AddDays(7).AddHours(4), false).Duration, 6);

            build.SetField(47, "");
            build.SetField(35, Monday.AddDays(2).ToString());
            Resource ann = file.getResourceByName("Ann");
            Assert.Equal(2, ann.TPDList.GetIntervalPeak(Monday.AddDays(2), Monday.AddDays(3)));
            Assert.True(ann.TPDList.GetIntervalOverallocation(Monday, Monday.AddDays(7)));
            Assert.False(ann.TPDList.GetIntervalOverallocation(Monday, Monday.AddDays(2)));
        }

        [Fact]
        public void SortedListKeepsKeysInOrder()
        {
            SortedList list = new SortedList();
            list[Monday.AddDays(2)] = "c";
            list[Monday] = "a";
            list.Add(Monday.AddDays(1), "b");
            Assert.Equal(new object[] { "a", "b", "c" }, Enumerable.Range(0, list.Count).Select(list.GetByIndex).ToArray());
            Assert.Null(list[Monday.AddDays(5)]);
            list.RemoveAt(0);
            Assert.Equal("b", list.Clone().GetByIndex(0));
        }
    }
}
