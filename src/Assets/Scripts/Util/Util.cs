/*
 * XML helpers and a reflection-based deep copy. The serializer methods write or read UTF-8 XML
 * with XmlSerializer and log any exception to the Unity console. On a failure or a missing file,
 * the readers return the type's default value. DeepCopy rebuilds reference types field by field,
 * recursing through arrays and base-class fields.
 */
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System;
using System.Reflection;

public static class Util
{
    public static void SerializeObject(object obj, string fileName)
    {
        // FileMode.Create overwrites an existing file.
        FileStream fs = File.Open(fileName, FileMode.Create);
        StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.UTF8);
        try
        {
            var namspaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps the default xsi and xsd
            // declarations off the root element.
            namspaces.Add(string.Empty, string.Empty);
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            serializer.Serialize(sw, obj, namspaces);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e.ToString());
        }
        finally
        {
            sw.Close();
            fs.Close();
        }
    }

    public static T DeserializeObjectByString<T>(string data)
    {
        StringReader sr = new StringReader(data);
        XmlReader xr = XmlReader.Create(sr);
        try
        {
            XmlSerializer serializer = new XmlSerializer(typeof (T));
            // Parse errors are logged and swallowed, so callers get default(T), null for classes,
            // rather than an exception.
            return (T)serializer.Deserialize(xr);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e.ToString());
        }

        return default(T);
    }

    public static T DeserializeObjectByFilePath<T>(string fileName)
    {
        if (File.Exists(fileName) == false)
        {
            UnityEngine.Debug.Log(string.Format("File({0}) does not exists", fileName));
            return default(T);
        }

        FileStream fs = File.Open(fileName, FileMode.Open);
        using(StreamReader reader = new StreamReader(fs, System.Text.Encoding.UTF8))
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(reader);
            }
            catch(Exception e)
            {
                UnityEngine.Debug.LogError(e.ToString());
            }
            finally
            {
                reader.Close();
                fs.Close();
            }
        }

        return default(T);
    }

	public static object DeepCopy(object obj)
	{
		if (obj == null)
		{
			return null;
		}
		Type type = obj.GetType();
		
		// Boxed value types are already copies and strings cannot change, so both are returned as
		// they are.
		if (type.IsValueType || type == typeof(string))
		{
			return obj;
		}
		else if (type.IsArray)
		{
			Type elementType = type.GetElementType();
			var array = obj as Array;
			Array copyed = Array.CreateInstance(elementType, array.Length);
			for (int i = 0; i < array.Length; ++i)
			{
				copyed.SetValue(DeepCopy(array.GetValue(i)), i);
			}
			return Convert.ChangeType(copyed, obj.GetType());
		}
		else if (type.IsClass)
		{
			// Activator needs a public parameterless constructor on the type and throws without
			// one.
			object instance = Activator.CreateInstance(obj.GetType());
			// Walks from the runtime type up through every base type with DeclaredOnly, so private
			// fields declared in base classes are copied too.
			for (Type declaring = type; declaring != null; declaring = declaring.BaseType)
			{
				FieldInfo[] fields = declaring.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				foreach (FieldInfo field in fields)
				{
					object fieldValue = field.GetValue(obj);
					// Null fields are skipped, leaving whatever the constructor set in the copy.
					if (fieldValue == null)
					{
						continue;
					}

					field.SetValue(instance, DeepCopy(fieldValue));
				}
			}
			return instance;
		}
		else
		{
			throw new ArgumentException("Unknown type");
		}
	}
}
