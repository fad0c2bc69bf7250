/*
 * Works out which TextStyle a grid item is drawn with. GetStyle first classifies the item as fixed
 * (a column header or a fixed-column cell), an assignment, a task or a resource, and records the
 * cell's field type. Gantt and GanttLimited views return the view's own GetTaskTextStyle result.
 * Other views index their TextStyles array by screen type and layer a base entry, a highlight
 * entry, a group row's style and a per-item format entry, each later step replacing the earlier
 * one. GetTierStyle picks the entry for tier 1, 2 or 3, and both methods build a new Arial style
 * when nothing was picked.
 */
using Velvario.MPPPCL.Mpp;
using System;

namespace AlveTra.GridControl
{
    public class TextStyles
    {
        /// <summary>
        /// Created once, when the class is first used, and shared through this static field.
        /// </summary>
        public static TextStyle AllStyle = new TextStyle();

        public static TextStyle GetStyle(object mItem, ViewData mView)
        {
            // Short form that allows highlight styling.
            return GetStyle(mItem, mView, true);
        }

        /// <summary>
        /// With AllowHighlight false, the array-based branches never apply highlight entry 0, so a
        /// highlighted item keeps its normal style.
        /// </summary>
        public static TextStyle GetStyle(object mItem, ViewData mView, bool AllowHighlight)
        {
            TextStyle mStyle = null;
            TextStyle[] theTextStyles = null;
            bool isFixed = false;
            // Holds the column's FieldType and is the key into a per-item format's text styles; it
            // stays 0 for items that are not cells.
            int TextStyleField = 0;

            Task task = null;
            Resource resource = null;
            ResourceAssignment assignment = null;

            if (mItem != null)
            {
                // A column header always counts as fixed and carries no field, so TextStyleField
                // stays 0.
                if (mItem is TColumn)
                {
                    isFixed = true;
                }
                else if (mItem is TCell)
                {
                    TCell cell = (TCell)mItem;
                    TextStyleField = cell.PColumn.FieldType;
                    if (cell.PColumn.Fixed)
                    {
                        isFixed = true;
                    }
                    else if (cell.PRow.Tag2 != null)
                    {
                        // When Tag2 is set but is not a ResourceAssignment, Tag is not examined,
                        // and the row gets no task, resource or assignment.
                        if (cell.PRow.Tag2 is ResourceAssignment)
                        {
                            assignment = (ResourceAssignment)cell.PRow.Tag2;
                        }
                    }
                    else if (cell.PRow.Tag != null)
                    {
                        if (cell.PRow.Tag is Task)
                        {
                            task = (Task)cell.PRow.Tag;
                        }
                        else
                        {
                            // Any tag that is not a Task is cast to Resource, and a tag of any
                            // other type makes this cast throw.
                            resource = (Resource)cell.PRow.Tag;
                        }
                    }
                }
                else if (mItem is Task)
                {
                    task = (Task)mItem;
                }
                else
                {
                    // An object that is not a TColumn, TCell or Task is cast to Resource and must
                    // be one. A null item skips this whole block, and in every array-based case
                    // below it ends with the fallback style.
                    resource = (Resource)mItem;
                }

            }

            if (mView != null)
            {
                // The Gantt screen types return the view's task style directly, passing the field,
                // the fixed flag and the highlight permission. Only other screen types reach the
                // TextStyles array.
                if ((mView.ScreenType == ScreenTypes.Gantt) || (mView.ScreenType == ScreenTypes.GanttLimited))
                {
                    return mView.GetTaskTextStyle(task, TextStyleField, isFixed, AllowHighlight);
                }
                else
                {
                    theTextStyles = mView.TextStyles;
                }
            }

            if (theTextStyles != null)
            {
                // mView is non-null here, because theTextStyles is only assigned from it. Entries
                // are read by fixed index, and only the higher ones are guarded by Length checks,
                // so the view's array must be long enough for the unguarded indices of its screen
                // type.
                switch (mView.ScreenType)
                {
                    // Network and PERT screens choose nothing here, so they always get the
                    // fallback style below.
                    case ScreenTypes.Network:
                    case ScreenTypes.PERTSummary:
                    case ScreenTypes.PERTEntry:
                    case ScreenTypes.PERTCost:
                    case ScreenTypes.PERTChart:
                    case ScreenTypes.PERTAnalysis:
                        break;
                    case ScreenTypes.Gantt:
                        if (isFixed)
                        {
                            mStyle = theTextStyles[1];
                        }
                        else if ((task != null) && (!task.IsNull))
                        {

                            if (task.Milestone.Bool)
                            {
                                mStyle = theTextStyles[5];
                            }
                            if (task.Summary.Bool)
                            {
                                mStyle = theTextStyles[4];
                            }
                            if ((task.UniqueID == 0) || (task.IsSubproject))
                            {
                                mStyle = theTextStyles[14];
                            }
                            if (task.Marked.Bool)
                            {
                                mStyle = theTextStyles[13];
                            }
                            if (task.ExternalTask.Bool)
                            {
                                mStyle = theTextStyles[15];
                            }
                            bool doeNotMergeStrikeThrough = false;
                            if (!task.IsActive && theTextStyles.Length > 18)
                            {
                                mStyle = theTextStyles[18];
                                doeNotMergeStrikeThrough = true;
                            }
                            if (mStyle == null)
                            {
                                if (task.Critical.Bool)
                                {
                                    mStyle = theTextStyles[3];

                                }
                                else
                                {
                                    mStyle = theTextStyles[2];
                                }
                            }
                            if ((task.Highlighted.Contains(mView.Name)) && (AllowHighlight))
                            {
                                mStyle = theTextStyles[0];
                            }

                            Format myFormat = (Format)task.Styles[mView.Name];
                            TextStyleEx disp = null;

                            if ((myFormat != null) && (myFormat.HasTextStyles))
                            {
                                if ((myFormat.TextStyles.ContainsKey(TextStyleField)))
                                {
                                    disp = (TextStyleEx)myFormat.TextStyles[TextStyleField];
                                    if (!task.IsActive)
                                    {
                                        disp.Strike = mStyle.Strike;
                                        disp.Underline = mStyle.Underline;
                                    }
                                }
                                else if ((myFormat.TextStyles.ContainsKey(65535)) && !doeNotMergeStrikeThrough)
                                {
                                    disp = (TextStyleEx)myFormat.TextStyles[65535];
                                }


                            }

                            if (task.UniqueID < 0 && task.GroupStyle != null)
                            {
                                mStyle = task.GroupStyle.Style;
                            }
                            if (disp != null)
                            {
                                mStyle = new TextStyle(disp.FontName, disp.FontSize, disp.color, disp.backColor, disp.backPattern, disp.Bold, disp.Italic, disp.Underline, disp.Strike, disp.colorRGB);
                            }
                        }
                        break;
                    case ScreenTypes.TeamUsage:
                        // Fixed cells and headers use entry 1 in each screen type handled here
                        // except Calendar, which uses entry 9.
                        if (isFixed)
                        {
                            mStyle = theTextStyles[1];
                        }
                        else if ((resource != null) && (!resource.IsNull))
                        {
                            // An overallocated resource gets entry 3 and any other resource entry
                            // 2. A highlight in this view, when allowed, replaces either with
                            // entry 0. For example, an overallocated, highlighted resource with
                            // AllowHighlight false keeps entry 3.
                            if (resource.Overallocated.Bool)
                            {
                                mStyle = theTextStyles[3];
                            }
                            else
                            {
                                mStyle = theTextStyles[2];
                            }
                            if ((resource.Highlighted.Contains(mView.Name)) && (AllowHighlight))
                            {
                                mStyle = theTextStyles[0];
                            }

                            // A group row, marked by a negative UniqueID and a GroupStyle, takes
                            // the group's style instead of the base style.
                            if (resource.UniqueID < 0 && resource.GroupStyle != null)
                            {
                                mStyle = resource.GroupStyle.Style;
                            }
                            // Looks up the resource's format for this view. The entry keyed by the
                            // cell's field wins, and the entry keyed 65535 is used only when the
                            // field has none. A found entry becomes a new TextStyle that replaces
                            // everything chosen before, including a group style.
                            Format myFormat = (Format)resource.Styles[mView.Name];
                            TextStyleEx disp = null;

                            if ((myFormat != null) && (myFormat.HasTextStyles))
                            {
                                if ((myFormat.TextStyles.ContainsKey(TextStyleField)))
                                {
                                    disp = (TextStyleEx)myFormat.TextStyles[TextStyleField];
                                }
                                else if ((myFormat.TextStyles.ContainsKey(65535)))
                                {
                                    disp = (TextStyleEx)myFormat.TextStyles[65535];
                                }
                            }
                            if (resource.UniqueID < 0 && resource.GroupStyle != null)
                            {
                                mStyle = resource.GroupStyle.Style;
                            }
                            if (disp != null)
                            {
                                mStyle = new TextStyle(disp.FontName, disp.FontSize, disp.color, disp.backColor, disp.backPattern, disp.Bold, disp.Italic, disp.Underline, disp.Strike, disp.colorRGB);
                            }
                        }
                        break;
                    case ScreenTypes.Usage:
                        if (isFixed)
                        {
                            mStyle = theTextStyles[1];
                        }
                        else
                        {
                            // An assignment row starts from entry 4 and then switches to the
                            // assignment's task, so the task block below can still replace that
                            // style.
                            if (assignment != null)
                            {
                                mStyle = theTextStyles[4];
                                task = assignment.Task;
                            }

                            // Reached only for resource items, because an assignment row never has
                            // resource set: the Tag2 branch skips Tag.
                            if ((resource != null) && (!resource.IsNull))
                            {
                                if (resource.Overallocated.Bool)
                                {
                                    mStyle = theTextStyles[3];
                                }
                                else
                                {
                                    mStyle = theTextStyles[2];
                                }
                                if ((resource.Highlighted.Contains(mView.Name)) && (AllowHighlight))
                                {
                                    mStyle = theTextStyles[0];
                                }

                                // Same lookup as for other rows: the field's entry first, then the
                                // 65535 entry, applied after any group style.
                                Format myFormat = (Format)resource.Styles[mView.Name];
                                TextStyleEx disp = null;

                                if ((myFormat != null) && (myFormat.HasTextStyles))
                                {
                                    if ((myFormat.TextStyles.ContainsKey(TextStyleField)))
                                    {
                                        disp = (TextStyleEx)myFormat.TextStyles[TextStyleField];
                                    }
                                    else if ((myFormat.TextStyles.ContainsKey(65535)))
                                    {
                                        disp = (TextStyleEx)myFormat.TextStyles[65535];
                                    }
                                }
                                if (resource.UniqueID < 0 && resource.GroupStyle != null)
                                {
                                    mStyle = resource.GroupStyle.Style;
                                }
                                if (disp != null)
                                {
                                    mStyle = new TextStyle(disp.FontName, disp.FontSize, disp.color, disp.backColor, disp.backPattern, disp.Bold, disp.Italic, disp.Underline, disp.Strike, disp.colorRGB);
                                }
                            }

                            // Handles plain task rows and the tasks of assignment rows. An
                            // inactive task switches to entry 9 when the array has more than nine
                            // entries. An active plain task row with no group style or format
                            // entry picks no array entry and gets the fallback style.
                            if (task != null)
                            {
                                Format myFormat = (Format)task.Styles[mView.Name];
                                TextStyleEx disp = null;
                                bool hasTextStyles = (myFormat != null) && (myFormat.HasTextStyles);

                                if (!task.IsActive && theTextStyles.Length > 9)
                                {
                                    mStyle = theTextStyles[9];
                                }
                                if (hasTextStyles)
                                {
                                    if ((myFormat.TextStyles.ContainsKey(TextStyleField)))
                                    {
                                        disp = (TextStyleEx)myFormat.TextStyles[TextStyleField];
                                    }
                                    else if ((myFormat.TextStyles.ContainsKey(65535)))
                                    {
                                        disp = (TextStyleEx)myFormat.TextStyles[65535];
                                    }
                                }
                                if (task.UniqueID < 0 && task.GroupStyle != null)
                                {
                                    mStyle = task.GroupStyle.Style;
                                }
                                if (disp != null)
                                {
                                    mStyle = new TextStyle(disp.FontName, disp.FontSize, disp.color, disp.backColor, disp.backPattern, disp.Bold, disp.Italic, disp.Underline, disp.Strike, disp.colorRGB);
                                }
                            }
                        }
                        break;
                    case ScreenTypes.TeamPlanner:
                        if (isFixed)
                        {
                            mStyle = theTextStyles[1];
                        }
                        else
                        {
                            bool Inactive = false;

                            // An assignment row starts from entry 8 and takes its resource from
                            // the assignment, so the resource block below runs. It also records
                            // whether the assignment's task is inactive.
                            if (assignment != null)
                            {
                                mStyle = theTextStyles[8];
                                resource = assignment.Resource;
                                Inactive = ((assignment.Task != null) && (!assignment.Task.IsActive));
                            }

                            // Later checks overwrite earlier ones, so the order of precedence is:
                            // milestone (5), summary (4), UniqueID 0 or subproject (7), marked
                            // (6), then inactive (14, only when the array is long enough). For
                            // example, a marked milestone ends on entry 6. Only when none of these
                            // matched does criticality choose 3 or 2.
                            if (task != null)
                            {

                                if (task.Milestone.Bool)
                                {
                                    mStyle = theTextStyles[5];
                                }
                                if (task.Summary.Bool)
                                {
                                    mStyle = theTextStyles[4];
                                }
                                if ((task.UniqueID == 0) || (task.IsSubproject))
                                {
                                    mStyle = theTextStyles[7];
                                }
                                if (task.Marked.Bool)
                                {
                                    mStyle = theTextStyles[6];
                                }
                                if (!task.IsActive && theTextStyles.Length > 14)
                                {
                                    mStyle = theTextStyles[14];
                                }
                                if (mStyle == null)
                                {
                                    if (task.Critical.Bool)
                                    {
                                        mStyle = theTextStyles[3];
                                    }
                                    else
                                    {
                                        mStyle = theTextStyles[2];
                                    }
                                }
                                if ((task.Highlighted.Contains(mView.Name)) && (AllowHighlight))
                                {
                                    mStyle = theTextStyles[0];
                                }

                                // The task's format for this view uses the same field-then-65535
                                // lookup, and a found entry replaces the layered result after any
                                // group style.
                                Format myFormat = (Format)task.Styles[mView.Name];
                                TextStyleEx disp = null;

                                if ((myFormat != null) && (myFormat.HasTextStyles))
                                {
                                    if ((myFormat.TextStyles.ContainsKey(TextStyleField)))
                                    {
                                        disp = (TextStyleEx)myFormat.TextStyles[TextStyleField];
                                    }
                                    else if ((myFormat.TextStyles.ContainsKey(65535)))
                                    {
                                        disp = (TextStyleEx)myFormat.TextStyles[65535];
                                    }
                                }
                                if (task.UniqueID < 0 && task.GroupStyle != null)
                                {
                                    mStyle = task.GroupStyle.Style;
                                }
                                if (disp != null)
                                {
                                    mStyle = new TextStyle(disp.FontName, disp.FontSize, disp.color, disp.backColor, disp.backPattern, disp.Bold, disp.Italic, disp.Underline, disp.Strike, disp.colorRGB);
                                }
                            }

                            // Runs for resource rows and, through their resource, for assignment
                            // rows. A plain resource row picks no array entry, so without a group
                            // style or format entry it gets the fallback style.
                            if (resource != null)
                            {
                                Format myFormat = (Format)resource.Styles[mView.Name];
                                TextStyleEx disp = null;

                                if ((myFormat != null) && (myFormat.HasTextStyles))
                                {
                                    if ((myFormat.TextStyles.ContainsKey(TextStyleField)))
                                    {
                                        disp = (TextStyleEx)myFormat.TextStyles[TextStyleField];
                                    }
                                    else if ((myFormat.TextStyles.ContainsKey(65535)))
                                    {
                                        disp = (TextStyleEx)myFormat.TextStyles[65535];
                                    }
                                }
                                // An inactive assignment switches to entry 14 when the array has
                                // more than fourteen entries, before the group style and format
                                // entry are applied.
                                if ((Inactive) && (theTextStyles.Length > 14))
                                {
                                    mStyle = theTextStyles[14];
                                }
                                if (resource.UniqueID < 0 && resource.GroupStyle != null)
                                {
                                    mStyle = resource.GroupStyle.Style;
                                }
                                if (disp != null)
                                {
                                    mStyle = new TextStyle(disp.FontName, disp.FontSize, disp.color, disp.backColor, disp.backPattern, disp.Bold, disp.Italic, disp.Underline, disp.Strike, disp.colorRGB);
                                }
                            }
                        }
                        break;
                    case ScreenTypes.GanttLimited:
                        if (isFixed)
                        {
                            mStyle = theTextStyles[1];
                        }
                        else if ((task != null) && (!task.IsNull))
                        {

                            if (task.Milestone.Bool)
                            {
                                mStyle = theTextStyles[5];
                            }
                            if (task.Summary.Bool)
                            {
                                mStyle = theTextStyles[4];
                            }
                            if ((task.UniqueID == 0) || (task.IsSubproject))
                            {
                                mStyle = theTextStyles[7];
                            }
                            if (task.Marked.Bool)
                            {
                                mStyle = theTextStyles[6];
                            }
                            if (task.ExternalTask.Bool)
                            {
                                mStyle = theTextStyles[8];
                            }

                            if (!task.IsActive && theTextStyles.Length > 10)
                            {
                                mStyle = theTextStyles[10];
                            }
                            if (mStyle == null)
                            {
                                if (task.Critical.Bool)
                                {
                                    mStyle = theTextStyles[3];
                                }
                                else
                                {
                                    mStyle = theTextStyles[2];
                                }
                            }
                            if ((task.Highlighted.Contains(mView.Name)) && (AllowHighlight))
                            {
                                mStyle = theTextStyles[0];
                            }

                            Format myFormat = (Format)task.Styles[mView.Name];
                            TextStyleEx disp = null;

                            if ((myFormat != null) && (myFormat.HasTextStyles))
                            {
                                if ((myFormat.TextStyles.ContainsKey(TextStyleField)))
                                {
                                    disp = (TextStyleEx)myFormat.TextStyles[TextStyleField];
                                }
                                else if ((myFormat.TextStyles.ContainsKey(65535)))
                                {
                                    disp = (TextStyleEx)myFormat.TextStyles[65535];
                                }
                            }
                            if (task.UniqueID < 0 && task.GroupStyle != null)
                            {
                                mStyle = task.GroupStyle.Style;
                            }
                            if (disp != null)
                            {
                                mStyle = new TextStyle(disp.FontName, disp.FontSize, disp.color, disp.backColor, disp.backPattern, disp.Bold, disp.Italic, disp.Underline, disp.colorRGB);
                            }
                        }
                        break;
                    case ScreenTypes.Calendar:

                        if (isFixed)
                        {
                            mStyle = theTextStyles[9];
                        }
                        else
                        {
                            if ((resource != null) && (!resource.IsNull))
                            {
                                // Resource cells whose field type is 1 use entry 0, and all other
                                // fields use entry 5.
                                if (TextStyleField == 1)
                                {
                                    mStyle = theTextStyles[0];
                                }
                                else
                                {
                                    mStyle = theTextStyles[5];
                                }

                                // A group row takes the group style, but a format entry found
                                // below still replaces it.
                                if (resource.UniqueID < 0 && resource.GroupStyle != null)
                                {
                                    mStyle = resource.GroupStyle.Style;
                                }

                                Format myFormat = (Format)resource.Styles[mView.Name];
                                TextStyleEx disp = null;
                                if ((myFormat != null) && (myFormat.HasTextStyles))
                                {
                                    if ((myFormat.TextStyles.ContainsKey(TextStyleField)))
                                    {
                                        disp = (TextStyleEx)myFormat.TextStyles[TextStyleField];
                                    }
                                    else if ((myFormat.TextStyles.ContainsKey(65535)))
                                    {
                                        disp = (TextStyleEx)myFormat.TextStyles[65535];
                                    }
                                }

                                if (resource.UniqueID < 0 && resource.GroupStyle != null)
                                {
                                    mStyle = resource.GroupStyle.Style;
                                }
                                if (disp != null)
                                {
                                    mStyle = new TextStyle(disp.FontName, disp.FontSize, disp.color, disp.backColor, disp.backPattern, disp.Bold, disp.Italic, disp.Underline, disp.Strike, disp.colorRGB);
                                }
                            }

                        }
                        break;

                }

            }

            // Every path that did not return early ends here. A missing array, an unhandled screen
            // type, a null array entry or an item that matched nothing all get this newly built
            // Arial style instead of null.
            if (mStyle == null)
            {
                mStyle = new TextStyle("Arial", 7.9f, 0, 16, 1, false, false, false);
            }

            return mStyle;
        }

        /// <summary>
        /// Chooses the style for tier 1, 2 or 3 of the view from its TextStyles array. Tier 3
        /// prefers its own entry and falls back to tier 2's entry when the array is too short.
        /// Other tier numbers, other screen types, or a view without styles get a new Arial style.
        /// </summary>
        public static TextStyle GetTierStyle(ViewData mView, int mTier)
        {
            TextStyle theDisplay = null;
            TextStyle[] theTextStyles = null;
            if (mView != null)
            {
                theTextStyles = mView.TextStyles;
            }

            if (theTextStyles != null)
            {
                switch (mView.ScreenType)
                {
                    case ScreenTypes.Gantt:
                        switch (mTier)
                        {
                            case 1:
                                theDisplay = theTextStyles[7];
                                break;
                            case 2:
                                theDisplay = theTextStyles[6];
                                break;
                            case 3:
                                {
                                    int mStyleID = 16;
                                    // Entry 16 exists only when the array has at least 17 entries.
                                    // For example, with 16 entries, 16 > 15, so tier 3 reuses
                                    // entry 6, the tier 2 style.
                                    if (mStyleID > theTextStyles.Length - 1)
                                        mStyleID = 6;
                                    theDisplay = theTextStyles[mStyleID];
                                }
                                break;
                        }
                        break;
                    case ScreenTypes.Usage:
                        switch (mTier)
                        {
                            case 1:
                                theDisplay = theTextStyles[6];
                                break;
                            case 2:
                                theDisplay = theTextStyles[5];
                                break;
                            case 3:
                                {
                                    int mStyleID = 7;
                                    // Entry 7 needs at least 8 entries; with fewer, tier 3 shares
                                    // entry 5 with tier 2.
                                    if (mStyleID > theTextStyles.Length - 1)
                                        mStyleID = 5;
                                    theDisplay = theTextStyles[mStyleID];
                                }
                                break;
                        }
                        break;
                    case ScreenTypes.TeamPlanner:
                        switch (mTier)
                        {
                            case 1:
                                theDisplay = theTextStyles[10];
                                break;
                            case 2:
                                theDisplay = theTextStyles[9];
                                break;
                            case 3:
                                {
                                    int mStyleID = 12;
                                    // Entry 12 needs 13 or more entries; otherwise tier 3 shares
                                    // entry 9 with tier 2.
                                    if (mStyleID > theTextStyles.Length - 1)
                                        mStyleID = 9;
                                    theDisplay = theTextStyles[mStyleID];
                                }
                                break;
                        }
                        break;
                    case ScreenTypes.Calendar:
                        switch (mTier)
                        {
                            case 1:
                                theDisplay = theTextStyles[8];
                                break;
                            case 2:
                                theDisplay = theTextStyles[7];
                                break;
                            case 3:
                                {
                                    int mStyleID = 6;
                                    if (mStyleID > theTextStyles.Length - 1)
                                        mStyleID = 7;
                                    theDisplay = theTextStyles[mStyleID];
                                }
                                break;
                        }
                        break;
                }

            }

            // Built from fixed Arial values that differ from GetStyle's fallback only in the
            // second argument, 8 instead of 7.9f.
            if (theDisplay == null)
            {
                theDisplay = new TextStyle("Arial", 8, 0, 16, 1, false, false, false);
            }
            return theDisplay;

        }
    }
}
