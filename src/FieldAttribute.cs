/*
 * Attribute that holds a field name and an optional integer subquery value in public fields.
 */
using System;

namespace Cloud.Public
{
    public class FieldAttribute : Attribute
    {
        public string field;
        public int subquery;
        public FieldAttribute(string field)
        {
            this.field = field;
        }

        public FieldAttribute(string field, int subquery)
        {
            this.field = field;
            this.subquery = subquery;
        }
    }
}
