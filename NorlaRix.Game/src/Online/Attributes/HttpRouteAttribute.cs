using System;

namespace NorlaRix.Game.Online.Attributes;

/// <summary>
/// Attribute to define HTTP Route for handling HTTP requests
/// </summary>
/// <param name="path">URL path (e.g: /callback)</param>
/// <param name="method">HTTP Method (GET, POST...)</param>
[AttributeUsage(AttributeTargets.Method)]
public class HttpRouteAttribute(string path, string method = "GET") : Attribute
{
    /// <summary>
    /// Path of the route.
    /// </summary>
    public string Path { get; } = path;

    /// <summary>
    /// Method used for the route.
    /// </summary>
    public string Method { get; } = method.ToUpper();
}
