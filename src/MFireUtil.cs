using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;

namespace MELVANIA
{
    class MFireUtil
    {
        /// <summary>
        /// Converts an object into a dictionary of its fields, recursing into
        /// arrays and lists. Value types are returned as they are and a failure
        /// returns the exception.
        /// </summary>
        public static object ToDictionary(string name, object obj)
        {
            // Any exception is returned instead of a dictionary, so callers must check whether
            // they got a Dictionary, a plain value or an Exception. A null argument, and so a null
            // field, becomes an Exception entry.
            try{
                Dictionary<string, object> dct = new Dictionary<string, object>();
                
                // Value types, structs included, come back whole rather than split into fields.
                if (obj.GetType().IsValueType || obj.GetType().IsPrimitive)
                {
                    return obj;
                }
                
                if (typeof(Array).IsAssignableFrom(obj.GetType())) 
                {
                    /// write an array, iterate by entry
                    /// by default arrays by in order of (row,col) = [0][0] .... [n][m]
                    MethodInfo iGetMethod = obj.GetType().GetProperty("Length").GetGetMethod();
                    // GetValue(int) serves one-dimensional and jagged arrays. A multi-dimensional
                    // array throws, so it comes back as the exception. Worked: "Fans" with two
                    // items gives keys "Fans_0" and "Fans_1".
                    int count = int.Parse( iGetMethod.Invoke(obj, null).ToString());
                    
                    Type[] indexTypes = new Type[1] { typeof(int) };
                    iGetMethod = obj.GetType().GetMethod("GetValue", indexTypes);
                    for (int i = 0; i < count ; i++)
                    {   
                        object[] idx = new object[1] { i };
                        object itm = iGetMethod.Invoke(obj, idx);
                        dct.Add(name + "_" + i, ToDictionary(name + "_" + i, itm));
                    }
                     
                }
                else if (typeof(IList).IsAssignableFrom(obj.GetType()))
                {
                    /// if the object is a list then iterate the list
                    PropertyInfo iCountProp = obj.GetType().GetProperty("Count");
                    MethodInfo iCountGetMethod = iCountProp.GetGetMethod();
                    int count = int.Parse(iCountGetMethod.Invoke(obj, null).ToString());
                    PropertyInfo iItemProp = obj.GetType().GetProperty("Item");
                    MethodInfo iItemGetMethod = iItemProp.GetGetMethod();

                    for (int i = 0; i < count; i++)
                    {
                        object[] idx = new object[1] { i };
                        object itm = iItemGetMethod.Invoke(obj, idx);
                        dct.Add(name + "_" + i, ToDictionary(name + "_" + i, itm));
                    }
                }
                else /// this is a leaf, it is an object itself
                {
                    // Base-class fields are left out, and strings also land here. Nested keys use
                    // only the field name. A reference cycle recurses until the stack overflows,
                    // which no catch can stop.
                    FieldInfo[] fieldInfos = obj.GetType().GetFields(BindingFlags.Public
                        | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly
                        | BindingFlags.Instance);
                    for (int i = 0; i < fieldInfos.Length; i++)
                    {
                        FieldInfo fieldInfo = fieldInfos[i];
                        dct.Add(fieldInfo.Name, ToDictionary(fieldInfo.Name, fieldInfo.GetValue(obj)));
                    }
                }
                return dct;
            }catch (Exception ex)
            {
                return ex;
            }
        }
    }
}
