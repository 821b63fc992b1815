using System;
using System.IO;
using FlaxClient.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FlaxClient.Engine
{
    /// <summary>
    /// The project file (.flaxproj, JSON) contents.
    /// </summary>
    public sealed class ProjectInfo
    {
        /// <summary>
        /// The camera spawn point in the default scene.
        /// </summary>
        public struct SceneSpawn
        {
            public Vector3 Position;
            public Vector3 Direction;
        }

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new ExtendedDefaultContractResolver(),
            Converters = { new VersionConverter() },
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
        };

        /// <summary>
        /// The project name.
        /// </summary>
        public string Name;

        /// <summary>
        /// The project version.
        /// </summary>
        public Version Version;

        /// <summary>
        /// The nickname of the engine build to open the project with.
        /// </summary>
        public string EngineNickname;

        /// <summary>
        /// The source branch of the engine build.
        /// </summary>
        public string Branch;

        /// <summary>
        /// The source commit of the engine build.
        /// </summary>
        public string Commit;

        /// <summary>
        /// The default scene asset id.
        /// </summary>
        public string DefaultScene;

        /// <summary>
        /// The camera spawn point in the default scene.
        /// </summary>
        public SceneSpawn DefaultSceneSpawn;

        /// <summary>
        /// The minimum engine version that opens the project.
        /// </summary>
        public Version MinEngineVersion;

        /// <summary>
        /// The project root folder (runtime only).
        /// </summary>
        [NoSerialize]
        public string ProjectFolderPath;

        /// <summary>
        /// The project file path (runtime only).
        /// </summary>
        [NoSerialize]
        public string ProjectPath;

        /// <summary>
        /// Loads the project file.
        /// </summary>
        public static ProjectInfo Load(string path)
        {
            var info = JsonConvert.DeserializeObject<ProjectInfo>(File.ReadAllText(path), Settings);
            info.ProjectPath = path;
            info.ProjectFolderPath = Path.GetDirectoryName(path);
            return info;
        }

        /// <summary>
        /// Saves the project file to <see cref="ProjectPath"/>.
        /// </summary>
        public void Save()
        {
            File.WriteAllText(ProjectPath, JsonConvert.SerializeObject(this, Settings));
        }
    }
}
