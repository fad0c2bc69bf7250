// Stand-in for Velvario.MPPPCL's support.SharedMPPFieldTypes: field values in the form the collaboration server shares them.
using System.Linq;
using Velvario.MPPPCL.Mpp;

namespace Velvario.MPPPCL.support.SharedMPPFieldTypes
{
    /// <summary>
    /// A field of a task, resource or assignment, as text.
    /// </summary>
    public class MPPField
    {
        public ClassType Type;
        public int FieldType;
        public string Text;
        /// <summary>Whether the text is a value of the field.</summary>
        public bool correct;

        public static MPPField CreateField(MPPFile file, ClassType type, int fieldType, string text, bool fromText)
        {
            return new MPPField { Type = type, FieldType = fieldType, Text = text, correct = file.IsFieldCorrect(type, fieldType, text) };
        }
    }

    public static class SharedMPPFieldUtils
    {
        /// <summary>The value sent to the server for a field (none for a refused value).</summary>
        public static object GetSharedObject(MPPField field)
        {
            return field == null ? null : field.Text;
        }
    }

    public static class FieldValuesCorrector
    {
        /// <summary>A pasted predecessors text with the list separator and without blanks: "2; 3 FS" gives "2,3FS".</summary>
        public static string GetCorrectPredecessorValue(string value)
        {
            return string.Join(",", value.Split(',', ';').Select(p => p.Replace(" ", "")).Where(p => p.Length > 0));
        }
    }

    /// <summary>
    /// A task's field, as the server names it.
    /// </summary>
    public class UniqueIdAndFieldType
    {
        public int UniqueID, FieldType;

        public UniqueIdAndFieldType(int uniqueID, int fieldType)
        {
            UniqueID = uniqueID;
            FieldType = fieldType;
        }
    }
}
