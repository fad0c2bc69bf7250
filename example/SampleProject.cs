using System;
using Velvario.MPPPCL.Mpp;

namespace Example
{
    /// <summary>A small project built through the model's own members, as a user would type it: two summaries,
    /// normal tasks and milestones, finish-to-start links and three resources with assignments.</summary>
    public static class SampleProject
    {
        public static readonly DateTime Start = new DateTime(2024, 1, 8, 8, 0, 0);

        // name, duration, predecessors (IDs), resources, outline level
        static readonly string[][] Rows =
        {
            new[] { "Design", "", "", "", "1" },
            new[] { "Requirements", "3d", "", "Ann", "2" },
            new[] { "Specification", "4d", "2", "Ann;Bob[50%]", "2" },
            new[] { "Design approved", "0d", "3", "", "2" },
            new[] { "Build", "", "", "", "1" },
            new[] { "Implementation", "10d", "4", "Bob;Carl", "2" },
            new[] { "Testing", "5d", "6", "Carl", "2" },
            new[] { "Release", "0d", "7", "", "2" },
        };

        public static MPPFile Build()
        {
            MPPFile file = new MPPFile();
            file.ProjectHeader.StartDate = Start;
            foreach (string[] row in Rows)
            {
                Task task = file.AddTaskAtEnd();
                task.SetField((int)kMPP_Field.Name, row[0], true);
                task.SetField((int)kMPP_Field.OutlineLevel, row[4], true);
                if (row[1] != "")
                    task.SetField((int)kMPP_Field.Duration, row[1], true);
                if (row[2] != "")
                    task.SetField((int)kMPP_Field.Predecessors, row[2], true);
                if (row[3] != "")
                    task.SetField((int)kMPP_Field.ResourceNames, row[3], true);
            }
            return file;
        }
    }
}
