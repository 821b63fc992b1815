namespace FlaxClient.Engine
{
    /// <summary>
    /// The package type, read from the Type element of its meta.xml. Unknown types read as the default value.
    /// </summary>
    public enum PackageType
    {
        Unknown,
        ProjectTemplate,
    }
}
