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

        /// <summary>Adds the task "User guide" at the end: 3 days, started with Implementation (6SS).</summary>
        public static Task AddUserGuide(MPPFile file)
        {
            Task doc = file.AddTaskAtEnd();
            doc.SetField((int)kMPP_Field.Name, "User guide", true);
            doc.SetField((int)kMPP_Field.Duration, "3d", true);
            doc.SetField((int)kMPP_Field.Predecessors, "6SS", true);
            return doc;
        }

        /// <summary>Sets some progress: Requirements done, Specification half done.</summary>
        public static void SetProgress(MPPFile file)
        {
            file.GetTaskById(2).SetField((int)kMPP_Field.PercentComplete, "100", true);
            file.GetTaskById(3).SetField((int)kMPP_Field.PercentComplete, "50", true);
        }
    }
}
