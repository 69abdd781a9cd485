using System;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Copies a stats object into another class with the same field names, such as PlayStats and
/// PlayStatsSecure or PlayerStats and PlayerStatsSecure. Each public field of the target takes
/// the source field of the same name, converted between plain numbers and their obscured
/// wrappers (and between number sizes); target fields missing from the source keep their initial
/// value. A null source gives null.
/// </summary>
public static class DataUtils
{
	public static T Convert<T>(object source)
	{
		if (source == null)
		{
			return default(T);
		}

		object target = Activator.CreateInstance(typeof(T));
		Type sourceType = source.GetType();

		foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			FieldInfo sourceField = sourceType.GetField(field.Name, BindingFlags.Public | BindingFlags.Instance);

			if (sourceField != null)
			{
				field.SetValue(target, ConvertValue(sourceField.GetValue(source), field.FieldType));
			}
		}

		return (T)target;
	}

	/// <summary>
	/// A value as the given type: unchanged when it already is one, else through its plain number
	/// (an obscured wrapper gives up the value it holds, and a wrapper target is made from one).
	/// </summary>
	internal static object ConvertValue(object value, Type type)
	{
		if (value == null)
		{
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}

		if (type.IsInstanceOfType(value))
		{
			return value;
		}

		object plain = Unwrap(value);

		if (type.IsPrimitive || type == typeof(string))
		{
			return System.Convert.ChangeType(plain, type, CultureInfo.InvariantCulture);
		}

		foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
		{
			if (method.Name == "op_Implicit" && method.ReturnType == type)
			{
				Type from = method.GetParameters()[0].ParameterType;

				if (from.IsPrimitive)
				{
					return method.Invoke(null, new object[] { System.Convert.ChangeType(plain, from, CultureInfo.InvariantCulture) });
				}
			}
		}

		throw new InvalidCastException("Cannot convert " + value.GetType().Name + " to " + type.Name);
	}

	private static object Unwrap(object value)
	{
		Type type = value.GetType();

		if (type.IsPrimitive)
		{
			return value;
		}

		foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
		{
			if (method.Name == "op_Implicit" && method.ReturnType.IsPrimitive && method.GetParameters()[0].ParameterType == type)
			{
				return method.Invoke(null, new object[] { value });
			}
		}

		return value;
	}
}
