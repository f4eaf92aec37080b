/*
 * A Json.NET contract resolver that filters serialized properties by name. With retain true only
 * the listed names are written; with retain false the listed names are dropped.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cloud.Public
{
    public class LimitPropsContractResolver : DefaultContractResolver
    {
        string[] props = null;
        bool retain;
                    /// <summary>    
                    /// 构造函数    
                    /// </summary>    
                    /// <param name="props">传入的属性数组</param>    
                    /// <param name="retain">true:保留自己传入的属性，false：剔除传入的属性</param>    
        public LimitPropsContractResolver(string[] props, bool retain = true)
        {
            //指定要序列化属性的清单    
            this.props = props;
            this.retain = retain;
        }
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            return base.CreateProperties(type, memberSerialization).Where(p => {
                // Matching uses the final JSON property name and is case-sensitive, and it applies
                // to every object type serialized with this resolver, nested ones included. props
                // must not be null, or Contains throws when contracts are built.
                return retain ? props.Contains(p.PropertyName) :
                    !props.Contains(p.PropertyName);
            }).ToList();
        }
    }
}
