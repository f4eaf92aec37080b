/*
 * Creates business classes by assembly file and class name through reflection, calls a named
 * public instance method on them, and wraps the result in a CloudDataEntity. InvokeMethod and
 * InvokePlatMethod each open a SqlConnection from one of SqlHelper's connection-string builders;
 * the other entry points pass no connection. InvokeResult and InvokeDefaultResult create the
 * instance through ClassInstance in a separate AppDomain, while InvokeLocalResult uses
 * ClassLocalInstance in the current domain. Every private *Result method finds the method without
 * regard to case, passes parameters to it (through IBaseBusiness properties when the class
 * implements that interface), and turns any result that is not a CloudDataEntity into JSON. A
 * missing class or method raises ResultException with code 901.
 */
using Cloud.Public.Entity;
using System;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;
using System.IO;

namespace Cloud.Public
{
    public static class DllHelper
    {
        /// <summary>
        /// 获取dll的程序集
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static Assembly GetAssembly(string filename)
        {
            // The file is looked for under the bin folder below AppPath. A missing file and a
            // failed load both give null rather than an exception.
            string apipath = CloudHelper.AppPath() + "\\bin\\" + filename;
            Assembly assembly = null;
            if (File.Exists(apipath))
            {
                try
                {
                    assembly = Assembly.LoadFrom(apipath);
                }
                catch (Exception)
                {
                    assembly = null;
                }
            }
            return assembly;
        }
        /// <summary>
        /// 根据返回结果数据
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="con"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        private static CloudDataEntity InvokeResult(CloudAssemblyEntity assembly, SqlConnection con, CloudParamEntity p)
        {

            CloudDataEntity ret = new CloudDataEntity();
            object result = null;
            // CreateInstance returns null when classname is not a type in the assembly, which
            // leads to the 901 "not found" branch below.
            object obj = ClassInstance(assembly.DllName, assembly.ClassName);
            if (obj != null)
            {
                // IgnoreCase lets MethodName differ in case from the declared method. GetMethod
                // throws AmbiguousMatchException if the class has several public overloads with
                // that name.
                var minfo = obj.GetType().GetMethod(assembly.MethodName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

                if (minfo == null)
                {
                    throw new ResultException(901, assembly.ClassName + "中没有找到方法" + assembly.MethodName + "！");
                }
                // Params and SqlConnection are set before the call, so a parameterless business
                // method can read them from its own properties.
                if (obj is IBaseBusiness)
                {
                    ((IBaseBusiness)obj).Params = p;
                    ((IBaseBusiness)obj).SqlConnection = con;
                }
                // Any method with parameters receives exactly (con, p) in that order. Another
                // count or incompatible parameter types make Invoke throw.
                if (minfo.GetParameters().Count() > 0)
                {
                    object[] invokeParm = { con, p };
                    // Exceptions thrown inside the business method arrive wrapped in
                    // TargetInvocationException.
                    result = minfo.Invoke(obj, invokeParm);
                }
                else
                {
                    result = minfo.Invoke(obj, null);
                }
            }
            else
            {
                throw new ResultException(901, "调用接口出错，未找到" + assembly.ClassName + "！");
            }
            // A CloudDataEntity result is returned as is. Anything else becomes indented JSON in
            // Data; for example, a void method gives a null result and so Data becomes "null".
            if (result is CloudDataEntity)
            {
                ret = (CloudDataEntity)result;
            }
            else
            {
                ret.Data = JsonHelper.ModelToJson<object>(result);
            }
            return ret;
        }
        /// <summary>
        /// 本地引用的dll，返回结果数据
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="con"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        private static CloudDataEntity InvokeLocalResult(CloudAssemblyEntity assembly, SqlConnection con, CloudParamEntity p)
        {

            CloudDataEntity ret = new CloudDataEntity();
            object result = null;
            // Follows the same steps as InvokeResult, but the instance comes from
            // ClassLocalInstance, so the assembly stays loaded in the current AppDomain.
            object obj = ClassLocalInstance(assembly.DllName, assembly.ClassName);
            if (obj != null)
            {
                var minfo = obj.GetType().GetMethod(assembly.MethodName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

                if (minfo == null)
                {
                    throw new ResultException(901, assembly.ClassName + "中没有找到方法" + assembly.MethodName + "！");
                }
                if (obj is IBaseBusiness)
                {
                    ((IBaseBusiness)obj).Params = p;
                    ((IBaseBusiness)obj).SqlConnection = con;
                }
                if (minfo.GetParameters().Count() > 0)
                {
                    object[] invokeParm = { con, p };
                    result = minfo.Invoke(obj, invokeParm);
                }
                else
                {
                    result = minfo.Invoke(obj, null);
                }
            }
            else
            {
                throw new ResultException(901, "调用接口出错，未找到" + assembly.ClassName + "！");
            }
            if (result is CloudDataEntity)
            {
                ret = (CloudDataEntity)result;
            }
            else
            {
                ret.Data = JsonHelper.ModelToJson<object>(result);
            }
            return ret;
        }
        /// <summary>
        /// 执行接口dll方法
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static CloudDataEntity InvokeMethod(CloudAssemblyEntity assembly, CloudParamEntity p)
        {
            // The connection is not opened here; SqlHelper's extension methods open it on demand
            // through CheckConnection. The using disposes it as soon as InvokeResult returns, so
            // the business object must not keep con for later.
            using (SqlConnection con = new SqlConnection(SqlHelper.CreateStoreConnectionString(p)))
            {
                return InvokeResult(assembly, con, p);
            }
        }
        /// <summary>
        /// 调用平台dll方法
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static CloudDataEntity InvokePlatMethod(CloudAssemblyEntity assembly, CloudParamEntity p)
        {
            using (SqlConnection con = new SqlConnection(SqlHelper.CreateMasterConnectionString(p)))
            {
                return InvokeResult(assembly, con, p);
            }

        }
        /// <summary>
        /// 在新的应用程序域中加载Dll文件，并创建指定类的实例
        /// </summary>
        /// <param name="dllname"></param>
        /// <param name="classname"></param>
        /// <returns></returns>
        public static object ClassInstance(string dllname, string classname)
        {
            var domainId = Guid.NewGuid().ToString("n");
            // Each call creates a uniquely named domain from a fresh GUID, loads the assembly into
            // it, creates the instance, and unloads the domain before returning the object.
            AppDomain ad = AppDomain.CreateDomain("PRILERIO" + domainId);
            // dllname is used as the assembly location directly; unlike GetAssembly, it is not
            // combined with the bin folder.
            AssemblyName targetAssembly = new AssemblyName { CodeBase = dllname };
            Assembly loadedAssembly = ad.Load(targetAssembly);
            object result = loadedAssembly.CreateInstance(classname); // 创建指定类的实例 
            AppDomain.Unload(ad);
            return result;
        }
        /// <summary>
        /// 加载指定的Dll文件，并创建指定类的实例
        /// </summary>
        /// <param name="dllname">dll文件名(和执行程序在同一目录下)</param>
        /// <param name="classname">需要实例化的类名</param>
        /// <returns></returns>
        public static object ClassLocalInstance(string dllname, string classname)
        {
            // Throws if the file cannot be loaded, and returns null only when classname is not
            // found in the assembly.
            return Assembly.LoadFrom(dllname).CreateInstance(classname); // 创建指定类的实例 (同一文件只加载一次)
        }
        /// <summary>
        /// 调用默认方法 
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static CloudDataEntity InvokeLocalMethod(CloudAssemblyEntity assembly, CloudParamEntity param)
        {
            // No connection is created. con is null, so a method with parameters receives (null,
            // param) and IBaseBusiness.SqlConnection is set to null.
            return InvokeLocalResult(assembly, null, param);
        }
        /// <summary>
        /// 调用方法，并返回结果
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static CloudDataEntity InvokeDefaultMethod(CloudAssemblyEntity assembly, CloudParamEntity param)
        {
            // Same as InvokeLocalMethod, but the instance comes from ClassInstance's separate
            // AppDomain.
            return InvokeResult(assembly, null, param);
        }
        /// <summary>
        /// 执行方法，并传入json参数
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="paramjson"></param>
        /// <returns></returns>
        public static CloudDataEntity InvokeParamJson(CloudAssemblyEntity assembly, string paramjson)
        {
            // Wraps the raw JSON in CloudParamEntity.Data and goes through InvokeDefaultResult,
            // which calls the method differently from InvokeResult.
            CloudParamEntity param = new CloudParamEntity() { Data = paramjson };
            return InvokeDefaultResult(assembly, param);
        }
        /// <summary>
        /// 执行默认方法，并且返回初始化之后的实例
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="paramEntity"></param>
        /// <returns></returns>
        private static CloudDataEntity InvokeDefaultResult(CloudAssemblyEntity assembly, CloudParamEntity paramEntity)
        {
            CloudDataEntity ret = new CloudDataEntity();
            object result = null;
            object obj = ClassInstance(assembly.DllName, assembly.ClassName);
            if (obj != null)
            {
                var minfo = obj.GetType().GetMethod(assembly.MethodName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (minfo == null)
                {
                    throw new ResultException(901, assembly.ClassName + "中没有找到方法" + assembly.MethodName + "！");
                }
                // IBaseBusiness classes get only Params, are called with no arguments, and their
                // SqlConnection is left untouched. Other classes are called with paramEntity as
                // the single argument, so their method must take exactly one parameter compatible
                // with CloudParamEntity.
                if (obj is IBaseBusiness)
                {
                    ((IBaseBusiness)obj).Params = paramEntity;
                    result = minfo.Invoke(obj, null);
                }
                else
                {
                    object[] invokeParm = { paramEntity };
                    result = minfo.Invoke(obj, invokeParm);
                }
            }
            else
            {
                throw new ResultException(901, "调用接口出错，未找到" + assembly.ClassName + "！");
            }
            if (result is CloudDataEntity)
            {
                ret = (CloudDataEntity)result;
            }
            else
            {
                ret.Data = JsonHelper.ModelToJson<object>(result);
            }
            return ret;
        }
    }
}
