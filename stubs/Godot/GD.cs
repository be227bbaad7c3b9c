// Stands in for the Godot engine: resource loading. The repository holds no art and no scenes, so every
// load gives a blank placeholder resource.
namespace Godot;

/// <summary>A loaded resource.</summary>
public class Resource { }

/// <summary>A 2D texture; on the stand-in a blank placeholder.</summary>
public class Texture2D : Resource { }

/// <summary>A saved scene; on the stand-in a blank placeholder.</summary>
public class PackedScene : Resource { }

/// <summary>Engine-wide calls.</summary>
public static class GD
{
    private static readonly Dictionary<string, Resource> Cache = new();

    /// <summary>
    /// The resource at <paramref name="path"/>: a blank placeholder of type <typeparamref name="T"/>, the same
    /// instance for the same path, as Godot's resource cache gives.
    /// </summary>
    public static T Load<T>(string path) where T : class
    {
        lock (Cache)
        {
            if (!Cache.TryGetValue(path, out var resource))
            {
                resource = (Resource)Activator.CreateInstance(typeof(T))!;
                Cache[path] = resource;
            }
            return (T)(object)resource;
        }
    }
}

/// <summary>Questions about resources without loading them.</summary>
public static class ResourceLoader
{
    /// <summary>Whether a resource can be loaded from the path: on the stand-in every path gives a placeholder.</summary>
    public static bool Exists(string path) => true;
}
