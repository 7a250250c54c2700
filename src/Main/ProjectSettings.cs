/*
 * Holds the project's named layers in a 32-slot table indexed by layer number and pushes them to
 * the engine.
 */
using UnityEngine;

// The project settings that Unity keeps outside the scripts: the layer table.
public static class ProjectSettings
{
    public static readonly string[] layers = new string[32];

    static ProjectSettings()
    {
        layers[0] = "Default";
        layers[1] = "TransparentFX";
        layers[2] = "Ignore Raycast";
        layers[4] = "Water";
        layers[5] = "UI";
        layers[8] = "Terrain";
        layers[9] = "Unit";
        layers[10] = "Building";
        layers[11] = "Tile";
        layers[12] = "BorderBox";
        layers[13] = "Rock";
        layers[16] = "Environment";
        layers[20] = "Sky";
        layers[21] = "EnvironmentHidden";
    }

    /// <summary>
    /// Empty slots stay null and are skipped, so only the fourteen named layers are registered.
    /// </summary>
    public static void Apply()
    {
        for (int i = 0; i < layers.Length; i++)
        {
            if (layers[i] != null)
            {
                Engine.SetLayerName(i, layers[i]);
            }
        }
    }
}
