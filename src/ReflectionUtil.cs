/*
 * Reads, writes and invokes members of an object by name through reflection, and builds plain-text
 * listings of its methods, fields and properties. Every lookup uses the same flag set, so public
 * and non-public, instance and static members are all candidates. When no match is found,
 * SetValue, GetValue and Invoke throw a NullReferenceException naming the member and the type
 * rather than returning a default.
 */
using System;
using System.Reflection;

public static class ReflectionUtil {
    /// <summary>
    /// Without FlattenHierarchy, lookups search the runtime type and what it inherits, but private
    /// fields declared in a base class are not found.
    /// </summary>
    private const BindingFlags BINDING_FLAGS = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    // assumes structure like an inpsector and uses public private or protected fields
    /// <summary> Sets a value. </summary>
    /// <param name="owner">        The owner. </param>
    /// <param name="attribute">    The attribute. </param>
    /// <param name="value">        The value. </param>
    public static void SetValue(object owner, string attribute, object value) {
        Type t = owner.GetType();
        FieldInfo fieldInfo = t.GetField(attribute, BINDING_FLAGS);

        if(fieldInfo == null) {
            throw new NullReferenceException("Field [" + attribute + "] was not found on Type " + t);
        }

        fieldInfo.GetValue(owner);
        fieldInfo.SetValue(owner, value);
    }

    public static object GetValue(object owner, string attribute) {
        Type t = owner.GetType();
        FieldInfo fieldInfo = t.GetField(attribute, BINDING_FLAGS);

        if(fieldInfo == null) {
            throw new NullReferenceException("Field [" + attribute + "] was not found on Type " + t);
        }

        return fieldInfo.GetValue(owner);
    }

    public static T GetValue<T>(object owner, string attribute) {
        // The cast only unboxes or converts by reference, so reading a field of another type, such
        // as an int field read as long, throws InvalidCastException.
        return (T)GetValue(owner, attribute);
    }

    public static string ListMethods(object owner) {
        MethodInfo[] methods = owner.GetType().GetMethods(BINDING_FLAGS);
        string s = "Methods:\n";
        foreach (var method in methods) {
            // Any method that is not public, including a protected or internal one, is labelled
            // private here.
            s += method.Name + " (" + (method.IsPublic ? "public" : "private") + " " + (method.IsStatic ? "static" : string.Empty) + ")\n";
        }

        return s;
    }

    public static string ListFields(object owner) {
        FieldInfo[] fields = owner.GetType().GetFields(BINDING_FLAGS);
        string s = "Methods:\n";
        foreach (var field in fields) {
            s += field.Name + " (" + (field.IsPublic ? "public" : "private") + " " + (field.IsStatic ? "static" : string.Empty) + ")\n";
        }

        return s;
    }

    public static string ListProperties(object owner) {
        PropertyInfo[] properties = owner.GetType().GetProperties(BINDING_FLAGS);
        string s = "Methods:\n";
        foreach (var property in properties) {
            s += property.Name + "\n";
        }

        return s;
    }

    public static void Invoke(object owner, string methodName, params string[] parameters) {
        // GetMethod by name alone throws AmbiguousMatchException when the type has overloads of
        // that name. The string arguments are passed as the argument array, so the target must
        // take exactly that many parameters that accept strings.
        MethodInfo targetInfo = owner.GetType().GetMethod(methodName, BINDING_FLAGS);

        if (targetInfo == null) {
            throw new NullReferenceException("Type " + owner.GetType() + " does not have Method [" + methodName + "]");
        }

        targetInfo.Invoke(owner, parameters);
    }

}
