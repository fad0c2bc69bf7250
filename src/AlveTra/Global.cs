using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlveTra.Screens;
using Velvario.MPPPCL.Mpp;

namespace AlveTra
{
    /// <summary>The platform the app runs on; the drawing differs a little between them.</summary>
    public enum Platform
    {
        Windows, IOS, Android, WindowsPhone, OSX
    }

    /// <summary>The application state the code reads; the host sets it up.</summary>
    public static class Global
    {
        /// <summary>The text of the keys; null until the host sets it.</summary>
        public static Lang lang;

        /// <summary>The open project and its views; null until the host sets it.</summary>
        public static App app;

        /// <summary>The planner edition, that allows editing; the host sets it.</summary>
        public static bool HPPMode;
        public static bool IsProjectPlan, BRITELORMode, IsTablet, IosVersionGreaterThan13;
        public static Platform Platform = Platform.Windows;
        public static string ProductName = "Velvario";
        /// <summary>Extra pixels around the outline plus/minus that still hit it (touch screens).</summary>
        public static int PlusMinusIconExtraTouchArea;
        /// <summary>Fonts drawn a point larger instead of smaller on the tablets.</summary>
        public static List<string> HandStyleFonts = new List<string> { "Bradley Hand", "Chalkboard SE", "Marker Felt", "Noteworthy" };

        /// <summary>Host callbacks, each optional: the on-screen keyboard, and the team members of the user's team schedule.</summary>
        public static Func<bool> VirtualKeyboardIsShowing;
        public static Func<Resource, bool> UPSIsTeamMember;
        public static Func<List<TeamMember>> UPSGetTeamMembers;

        public static class PlatformID
        {
            public const AlveTra.Platform WindowsPhone = AlveTra.Platform.WindowsPhone;
        }

        /// <summary>A member of the user's team schedule.</summary>
        public class TeamMember
        {
            public string Name, Email;
        }

        public class AppSettings
        {
            public bool ShowHighlight = true, is3D, HideOverallocationAlerts, HideScheduleDuringTimeOffHoliday;
        }

        /// <summary>The titles of the fields in the user's language.</summary>
        public static ColumnTitles Column_Titles
        {
            get { return new ColumnTitles(lang); }
        }

        /// <summary>The font family of the user interface, as fontconfig knows it.</summary>
        public static string GetUiFontName()
        {
            return "DejaVu Sans";
        }

        public static string GetName(string path)
        {
            return Path.GetFileName(path);
        }

        public static string GetFullName(string path)
        {
            return Path.GetFullPath(path);
        }

        public static string GetLastSavedDate(string path)
        {
            return File.GetLastWriteTime(path).ToString("d");
        }

        /// <summary>The app: the open file, its views (upper and lower when the window is split) and the app's options.</summary>
        public class App
        {
            public MPPFile mFile;
            public ScreenControl activeView, upperView, lowerView;
            public AppSettings AppSettings = new AppSettings();
            public OptionsViewDate OptionsViewDate = new OptionsViewDate();
            /// <summary>False keeps a view's items as they are when it is filled again.</summary>
            public bool SwitchFill = true;
            public bool changesWereMade, InCollaboration;
            /// <summary>Shell actions the host may set: show a view by name, open a subproject, enable undo and redo.</summary>
            public Action<string> SwitchToView;
            public Action<Task> OpenSubproject;
            public Action<bool, bool> SetUndoRedoEnable;
            Resource mUnassignedRes;

            public App(MPPFile file)
            {
                mFile = file;
            }

            public Lang Lang
            {
                get { return lang; }
            }

            public bool mppIsOpen
            {
                get { return mFile != null; }
            }

            public bool IsWindowSplit
            {
                get { return upperView != null && lowerView != null; }
            }

            /// <summary>The resource row of the assignments without resource.</summary>
            public Resource UnassignedRes
            {
                get
                {
                    if (mUnassignedRes == null || mUnassignedRes.ParentFile != mFile)
                        mUnassignedRes = new Resource(mFile) { Name = lang.ValueForKey("kBubbleView_Resources_Unassigned") };
                    mUnassignedRes.ResourceAssignments = mFile.GetAllUnassigned().Cast<ResourceAssignment>().ToList();
                    return mUnassignedRes;
                }
            }

            public bool ViewIsEditable()
            {
                return HPPMode && activeView != null && activeView.View != null;
            }

            public bool CanUseTeamScheduling()
            {
                return UPSGetTeamMembers != null;
            }

            public void RefreshItems(string viewName)
            {
                RefreshItems(false, viewName);
            }

            /// <summary>Shows the changed items in the views of the window (the named view made the change).</summary>
            public void RefreshItems(bool newItems, string viewName)
            {
                foreach (ScreenControl view in new[] { upperView, lowerView }.Distinct())
                {
                    if (view != null && view.Filled)
                        view.RefreshScreen(newItems);
                }
            }
        }
    }
}
