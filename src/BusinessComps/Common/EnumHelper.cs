/*
 * Turns enum members into display data by reflection. For each member it reads the integer value,
 * the name, and the text of any DescriptionAttribute, and it can separately read a column name and
 * subquery number from a FieldAttribute. Both lookups find the member's FieldInfo by its
 * ToString() name and fall back to that name when the attribute is missing.
 */
using System;
using System.Collections.Generic;

namespace Cloud.Public
{
    /// <summary>
    /// One enum member as returned by QueryEnumItemList. The lower-case property names appear
    /// unchanged when the object is serialized with Json.NET's default naming.
    /// </summary>
    public class EnumBaseEntity
    {
        /// <summary>
        /// 键
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string text { get; set; }
        /// <summary>
        /// 值
        /// </summary>
        public int value { get; set; }
    }
    /// <summary>
    /// 枚举类型的助手类
    /// </summary>
    public class EnumHelper
    {
        /// <summary>
        /// 查询枚举项目
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static List<EnumBaseEntity> QueryEnumItemList<T>()
        {
            List<EnumBaseEntity> list = new List<EnumBaseEntity>();
            // T must be an enum: Enum.GetValues throws for any other type. The (int) unboxing
            // below also needs an int underlying type, and a long or byte enum throws
            // InvalidCastException. For example, a member A = 1 marked [Description("x")] yields
            // value 1, name "A", text "x".
            var enums = Enum.GetValues(typeof(T)).GetEnumerator();
            while (enums.MoveNext())
            {
                list.Add(new EnumBaseEntity()
                {
                    value = (int)enums.Current,
                    name = enums.Current.ToString(),
                    text = GetDescription((Enum)enums.Current)
                });
            }
            return list;
        }
        /// <summary>
        /// 根据枚举获取字段注释
        /// </summary>
        /// <param name="enumName"></param>
        /// <returns></returns>
        public static string GetDescription(Enum enumName)
        {
            string description = string.Empty;
            // For a combined flags value or an undefined number, ToString() gives text such as "A,
            // B" or "5" that matches no field. GetField then returns null and the method falls
            // back to that text.
            System.ComponentModel.DescriptionAttribute[] attrs = GetDescriptAttr(enumName.GetType().GetField(enumName.ToString()));
            if (attrs != null && attrs.Length > 0)
            {
                // Only the first DescriptionAttribute is used, and inherited attributes are not
                // searched.
                description = attrs[0].Description;
            }
            else
            {
                description = enumName.ToString();
            }
            return description;
        }

        /// <summary>
        /// 根据枚举获取字段名
        /// </summary>
        /// <param name="enumName"></param>
        /// <returns></returns>
        public static string GetField(Enum enumName, out int? subquery)
        {
            subquery = null;
            string field = string.Empty;
            FieldAttribute[] attrs = GetFieldAttr(enumName.GetType().GetField(enumName.ToString()));
            if (attrs != null && attrs.Length > 0)
            {
                field = attrs[0].field;
                // A subquery of 0 counts as unset and leaves the out value null; any other number
                // is passed out.
                if (attrs[0].subquery != 0)
                {
                    subquery = attrs[0].subquery;
                }
            }
            else
            {
                field = enumName.ToString();
            }
            return field;
        }
        /// <summary>
        /// 根据枚举获取字段名
        /// </summary>
        /// <param name="enumName"></param>
        /// <returns></returns>
        public static string GetField(Enum enumName)
        {
            int? subquery;
            return GetField(enumName, out subquery);
        }
        /// <summary>
        /// 得到枚举的自定义描述属性值
        /// </summary>
        /// <param name="fieldInfo"></param>
        /// <returns></returns>
        private static System.ComponentModel.DescriptionAttribute[] GetDescriptAttr(System.Reflection.FieldInfo fieldInfo)
        {
            if (fieldInfo != null)
            {
                return (System.ComponentModel.DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            }
            return null;
        }
        private static FieldAttribute[] GetFieldAttr(System.Reflection.FieldInfo fieldInfo)
        {
            if (fieldInfo != null)
            {
                return (FieldAttribute[])fieldInfo.GetCustomAttributes(typeof(FieldAttribute), false);
            }
            return null;
        }
    }
}
