/*
 * A plain data holder for one field's settings that does nothing beyond storing thirteen values.
 * An instance is filled in one of two ways: the empty constructor followed by property setters,
 * which is how Json.NET deserializes it, or one of four constructors that differ in which values
 * they take and which they default. The three shorter constructors always set the size to 200, the
 * tag to 0 and the comment to an empty string.
 */
using System;

using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cloud.Public {
    /// <summary>
    /// OptOut makes Json.NET read and write every public property unless it is marked JsonIgnore,
    /// so renaming a property changes its JSON key.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class CloudFieldEntity {

        // sqlserver
        public int FieldId { get; set; }
        public String FieldName { get; set; }
        public String FieldType { get; set; }
        public String FieldLabel { get; set; }
        /// <summary>
        /// FieldSize and FieldWidth are separate values: only the full constructor takes a size,
        /// while the others take a width and fix the size at 200.
        /// </summary>
        public int FieldSize { get; set; }
        public int FieldWidth { get; set; }
        /// <summary>
        /// SumType is free text: the shorter constructors default it to "NONE", but after the empty
        /// constructor it is null.
        /// </summary>
        public String SumType { get; set; }
        /// <summary>
        /// Visible defaults to true in the shorter constructors but is false after the empty
        /// constructor, and Enabled is false everywhere unless it is passed.
        /// </summary>
        public Boolean Visible { get; set; }
        public Boolean Enabled { get; set; }

        // dotnet
        public String GroupLabel { get; set; }
        public int Tag { get; set; }
        public String Comment { get; set; }
        public int FieldColor { get; set; }

        /// <summary>
        /// 空构造
        /// </summary>
        public CloudFieldEntity() { }

        /// <summary>
        /// 完整构造
        /// </summary>
        /// <param name="fieldid">fieldid</param>
        /// <param name="fieldname">fieldname</param>
        /// <param name="fieldtype">fieldtype</param>
        /// <param name="fieldlabel">fieldlabel</param>
        /// <param name="fieldsize">fieldsize</param>
        /// <param name="fieldwidth">fieldwidth</param>
        /// <param name="sumtype">sumtype</param>
        /// <param name="visible">visible</param>
        /// <param name="grouplabel">grouplabel</param>
        /// <param name="tag">tag</param>
        /// <param name="comment">comment</param>
        /// <param name="enabled">enabled</param>
        /// <param name="fieldcolor">fieldcolor</param>
        public CloudFieldEntity(int fieldid, String fieldname, String fieldtype, String fieldlabel, int fieldsize, int fieldwidth, String sumtype, Boolean visible, String grouplabel, int tag, String comment, Boolean enabled = false, int fieldcolor = 0) {
            // Every argument is copied straight to its property with no checks, so null strings
            // and negative sizes or widths are stored as given; only enabled and fieldcolor are
            // optional.
            FieldId = fieldid;
            FieldName = fieldname;
            FieldType = fieldtype;
            FieldLabel = fieldlabel;
            FieldSize = fieldsize;
            FieldWidth = fieldwidth;
            SumType = sumtype;
            Visible = visible;
            GroupLabel = grouplabel;
            Tag = tag;
            Comment = comment;
            Enabled = enabled;
            FieldColor = fieldcolor;
        }

        /// <summary>
        /// 构造2
        /// </summary>
        /// <param name="fieldid"></param>
        /// <param name="fieldname"></param>
        /// <param name="fieldlabel"></param>
        /// <param name="fieldwidth"></param>
        /// <param name="grouplabel"></param>
        /// <param name="sumtype"></param>
        /// <param name="visible"></param>
        /// <param name="enabled"></param>
        /// <param name="fieldcolor"></param>
        public CloudFieldEntity(int fieldid, String fieldname, String fieldlabel, int fieldwidth, String grouplabel, String sumtype = "NONE", Boolean visible = true, Boolean enabled = false, int fieldcolor = 0) {
            // Unlike the overload without a group label, grouplabel has no default here, while the
            // type is always varchar and the size always 200.
            FieldId = fieldid;
            FieldName = fieldname;
            FieldType = "varchar";
            FieldLabel = fieldlabel;
            FieldSize = 200;
            FieldWidth = fieldwidth;
            GroupLabel = grouplabel;
            Tag = 0;
            Comment = "";

            SumType = sumtype;
            Visible = visible;
            Enabled = enabled;
            FieldColor = fieldcolor;
        }

        /// <summary>
        /// 构造3
        /// </summary>
        /// <param name="fieldid"></param>
        /// <param name="fieldname"></param>
        /// <param name="fieldlabel"></param>
        /// <param name="fieldwidth"></param>
        /// <param name="sumtype"></param>
        /// <param name="visible"></param>
        /// <param name="enabled"></param>
        /// <param name="fieldcolor"></param>
        public CloudFieldEntity(int fieldid, String fieldname, String fieldlabel, int fieldwidth, String sumtype = "NONE", Boolean visible = true, Boolean enabled = false, int fieldcolor = 0) {
            // A call such as new CloudFieldEntity(3, "Qty", "Quantity", 80) can only reach this
            // constructor, since the others need a fifth argument; it yields type varchar, size
            // 200, an empty group label and comment, tag 0, SumType NONE, Visible true, Enabled
            // false and color 0.
            FieldId = fieldid;
            FieldName = fieldname;
            FieldType = "varchar";
            FieldLabel = fieldlabel;
            FieldSize = 200;
            FieldWidth = fieldwidth;
            GroupLabel = "";
            Tag = 0;
            Comment = "";

            SumType = sumtype;
            Visible = visible;
            Enabled = enabled;
            FieldColor = fieldcolor;
        }

        /// <summary>
        /// 构造4
        /// </summary>
        /// <param name="fieldid"></param>
        /// <param name="fieldname"></param>
        /// <param name="fieldtype"></param>
        /// <param name="fieldlabel"></param>
        /// <param name="fieldwidth"></param>
        /// <param name="sumtype"></param>
        /// <param name="visible"></param>
        /// <param name="enabled"></param>
        /// <param name="fieldcolor"></param>
        public CloudFieldEntity(int fieldid, String fieldname, String fieldtype, String fieldlabel, int fieldwidth, String sumtype = "NONE", Boolean visible = true, Boolean enabled = false, int fieldcolor = 0) {
            FieldId = fieldid;
            FieldName = fieldname;
            FieldType = fieldtype;
            FieldLabel = fieldlabel;
            // The size stays 200 even when a type other than varchar is passed.
            FieldSize = 200;
            FieldWidth = fieldwidth;
            GroupLabel = "";
            Tag = 0;
            Comment = "";

            SumType = sumtype;
            Visible = visible;
            Enabled = enabled;
            FieldColor = fieldcolor;
        }
    }
}
