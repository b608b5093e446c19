/*
 * Describes one module by assembly name, CLR type name and module name, plus an assembly path set
 * afterwards whose existence is checked once. Equality and hashing use only the three name fields,
 * ignoring case, so two manifests with different paths still compare equal and collapse into one
 * entry in sets or dictionaries.
 */
using System;
using System.IO;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;

namespace Lordetro.Em2s.Application.Foundation.Modularity;

internal class ModuleManifest : IEquatable<ModuleManifest>
{
    public string Assembly { get; set; } = default!;

    public string AssemblyFilePath { get; private set; } = default!;

    public bool AssemblyFileExist { get; private set; }

    public string ClrTypeFullName { get; set; } = default!;

    public string Name { get; set; } = default!;

    /// <summary>
    /// Records the path and checks the disk at this moment only; AssemblyFileExist is not refreshed
    /// later, so it can go stale if the file appears or vanishes afterwards. Returns the same
    /// instance so the call can be chained after initialisation.
    /// </summary>
    public ModuleManifest WithAssemblyPath(string assemblyPath)
    {
        AssemblyFilePath = assemblyPath;
        AssemblyFileExist = File.Exists(AssemblyFilePath);

        return this;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        return $"{Name} => {AssemblyFilePath} (Exist: {AssemblyFileExist})";
    }

    public bool Equals(ModuleManifest? other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return string.Equals(Assembly, other.Assembly, StringComparison.OrdinalIgnoreCase)
            && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase)
            && string.Equals(ClrTypeFullName, other.ClrTypeFullName, StringComparison.OrdinalIgnoreCase);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        if (obj == null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // The exact type check keeps an instance of a derived type from equalling a base instance.
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((ModuleManifest)obj);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // The same fields as Equals, compared the same way.
        return HashCode.Combine(StringComparer.OrdinalIgnoreCase.GetHashCode(Assembly ?? string.Empty),
                                StringComparer.OrdinalIgnoreCase.GetHashCode(Name ?? string.Empty),
                                StringComparer.OrdinalIgnoreCase.GetHashCode(ClrTypeFullName ?? string.Empty));
    }
}
