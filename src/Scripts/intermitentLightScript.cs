using UnityEngine;

public class intermitentLightScript : MonoBehaviour
{
    float intensity;
    float range;
    Light light;

    // Start is called before the first frame update
    void Start()
    {
        light = this.GetComponent<Light>();
        intensity = light.intensity;
        range = light.range;        
    }

    // Update is called once per frame
    void Update()
    {
        // Flickers between 40% and roughly 100% of the starting intensity.
        light.intensity = (0.4f+Mathf.PerlinNoise(Time.fixedTime*5,0f)*0.6f)*intensity;
    }
}
