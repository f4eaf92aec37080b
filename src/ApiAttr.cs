/*
 * Marks classes or methods with API metadata: a code, a name, and optionally an author and a date,
 * all exposed through read-only properties. AttributeUsage lets one target carry several instances
 * and keeps them off derived classes.
 */
using System;

namespace Cloud.Public
{
    //AllowMultiple 多次使用
    //Inherited 是否继承

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
    public class ApiAttr : Attribute
    {
        private string api_code;
        private string api_author;
        private string api_name;
        private DateTime api_date;

        public ApiAttr(string api_Code, string api_Name)
        {
            api_code = api_Code;
            api_name = api_Name;
        }

        /// <summary>
        /// The date text is parsed by Convert.ToDateTime under the current culture, so unparsable
        /// text throws FormatException and a null string yields DateTime.MinValue.
        /// </summary>
        public ApiAttr(string api_Code, string api_Name,string api_Author, string api_Date)
        {
            api_code = api_Code;
            api_author = api_Author;
            api_name = api_Name;
            api_date = Convert.ToDateTime(api_Date);
        }


        /// <summary>
        /// Only the name is set here, so ApiCode and ApiAuthor read null and ApiDate reads
        /// default(DateTime).
        /// </summary>
        public ApiAttr(string api_name)
        {
            this.api_name = api_name;
        }


        public string ApiCode
        {
            get
            {
                return api_code;
            }
        }

        public string ApiAuthor
        {
            get
            {
                return api_author;
            }
        }

        public string ApiName
        {
            get
            {
                return api_name;
            }
        }

        public DateTime ApiDate
        {
            get
            {
                return api_date;
            }
        }

    }
}
