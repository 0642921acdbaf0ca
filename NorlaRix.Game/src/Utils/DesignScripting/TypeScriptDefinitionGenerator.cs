/*
 * Turns CLR types into TypeScript declaration text by reflection. Generate writes an enum or class
 * declaration for each exported type, then one interface per prototype entry listing its method
 * signature strings, then declares the global Game constant. Type references inside those
 * declarations resolve through GetJsEquivalent, which keeps a type's name only when it is in the
 * exported list and otherwise falls back to any.
 */
using System.Reflection;

namespace NorlaRix.Game.Utils.DesignScripting;

public static class TypeScriptDefinitionGenerator
{
    public static string Generate(
        IEnumerable<Type> typesToExport,
        IEnumerable<(string typeName, string[] methods)> prototypeMethods)
    {
        using var writer = new StringWriter();
        foreach (var type in typesToExport)
        {
            if (type.IsEnum)
                DeclareEnum(type, writer);
            else
                DeclareType(type, writer, typesToExport);
        }

        foreach (var proto in prototypeMethods)
        {
            writer.WriteLine($"declare interface {proto.typeName} {{");
            foreach (var method in proto.methods)
                writer.WriteLine($"    {method}");

            writer.WriteLine("}");
            writer.WriteLine();
        }

        // Matches the global name that PrepareEngine binds the receiver to.
        writer.WriteLine("declare const Game:JintReceiver");

        return writer.ToString();
    }

    private static void DeclareEnum(Type enumType, StringWriter writer)
    {
        writer.WriteLine($"declare enum {enumType.Name} {{");
        foreach (var name in Enum.GetNames(enumType))
            writer.WriteLine($"    {name},");

        writer.WriteLine("}");
        writer.WriteLine();
    }

    private static void DeclareType(Type type, StringWriter writer, IEnumerable<Type> allTypes)
    {
        // Only properties with a public getter are emitted, and setters are not reflected in the
        // output.
        var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetMethod != null && p.GetMethod.IsPublic);

        // Handle public methods (excluding accessors and methods declared by object)
        var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .Where(m => !m.IsSpecialName && !m.IsStatic && m.DeclaringType != typeof(object));

        writer.WriteLine($"declare class {type.Name} {{");

        // Handle constructor (if exists)
        foreach (var constructor in type.GetConstructors())
        {
            // Each public constructor becomes its own constructor line, which TypeScript reads as
            // overloads.
            if (constructor.IsPublic)
            {
                var parameters = constructor.GetParameters();
                var paramList = string.Join(", ", parameters.Select(p => $"{p.Name}: {GetJsEquivalent(p.ParameterType, allTypes)}"));
                writer.WriteLine($"    constructor({paramList});");
            }
        }

        // Handle properties
        foreach (var prop in properties)
            writer.WriteLine($"    {prop.Name}: {GetJsEquivalent(prop.PropertyType, allTypes)};");

        // Handle public methods
        foreach (var method in methods)
        {
            var parameters = method.GetParameters();
            var paramList = string.Join(", ", parameters.Select(p => $"{p.Name}: {GetJsEquivalent(p.ParameterType, allTypes)}"));
            // A void return type matches none of the cases in GetJsEquivalent and so is written as
            // any.
            var returnType = GetJsEquivalent(method.ReturnType, allTypes);
            writer.WriteLine($"    {method.Name}({paramList}): {returnType};");
        }

        writer.WriteLine("}");
        writer.WriteLine();
    }

    private static string GetJsEquivalent(Type type, IEnumerable<Type>? knownTypes = null)
    {
        knownTypes ??= [];
        if (type == typeof(string)) return "string";
        // Numeric types other than int, float and double, such as long, fall through to the
        // known-type check and become any unless they are exported.
        if (type == typeof(int) || type == typeof(float) || type == typeof(double)) return "number";
        if (type == typeof(bool)) return "boolean";
        if (type.IsEnum) return type.Name; // TS enum
        if (type == typeof(object)) return knownTypes.Any(s => s.FullName == type.FullName) ? type.Name : "any";

        // Generic types
        if (type.IsGenericType)
        {
            // List<T> maps recursively to T[], so List<DesignKeyframe> becomes DesignKeyframe[]
            // when DesignKeyframe is exported and any[] otherwise; other generic types go to the
            // fallback.
            if (type.GetGenericTypeDefinition() == typeof(List<>))
                return $"{GetJsEquivalent(type.GetGenericArguments()[0], knownTypes)}[]";
        }

        // Fallback for unknown types
        return knownTypes.Any(s => s.FullName == type.FullName) ? type.Name : "any";
    }
}
