/*
 * Tells Full Inspector where its own files live and where it writes its generated and local
 * generated files.
 */
using FullInspector;

public class fiEngineSettings : fiSettingsProcessor {
    public void Process() {
        fiSettings.RootDirectory = "Assets/Code/Engine/External/FullInspector2/";
        fiSettings.RootGeneratedDirectory = "Assets/Code/Project/FullInspector2_Generated/";
        fiSettings.RootLocalGeneratedDirectory = "Assets/Temp/FullInspector2_LocalGenerated/";
    }
}
