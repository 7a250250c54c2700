/*
 * Fades out one fog particle system and removes it from the vision manager's per-tile list.
 * startFadeOut scatters the live particles with random velocities and starts a coroutine that
 * lowers their alpha each step until it reaches zero. Delete removes the object at once instead.
 * tile is 1-based and picks the list entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class fogParticleScript : MonoBehaviour
{
    int fade;
    public int tile;
    private IEnumerator coroutine;
    public bool isFading;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void startFadeOut(){
        // A second call while a fade is running does nothing.
        if(coroutine!=null){
            return;
        }
        
        isFading = true;

        this.gameObject.SetActive(true);

        int i = this.GetComponent<ParticleSystem>().particleCount;
        ParticleSystem.Particle[] m_Particles = new ParticleSystem.Particle[i];
        this.GetComponent<ParticleSystem>().GetParticles(m_Particles);

        for(int j=0;j<m_Particles.Length;j++){
            // The y range is always positive, so the fog rises as it scatters.
            m_Particles[j].velocity = new Vector3(Random.Range(-30f,30f),Random.Range(5f,30f),Random.Range(-30f,30f));
        }

        this.GetComponent<ParticleSystem>().SetParticles(m_Particles,i);

        coroutine = fadeOutCoroutine();
        StartCoroutine(coroutine);

    }


    IEnumerator fadeOutCoroutine(){
    
        while(true){

            // Waits one frame's duration as measured when the wait begins.
            yield return new WaitForSeconds(Time.deltaTime);

            int i = this.GetComponent<ParticleSystem>().particleCount;
            ParticleSystem.Particle[] m_Particles = new ParticleSystem.Particle[i];  
            this.GetComponent<ParticleSystem>().GetParticles(m_Particles);

            // On this cubic curve, fade 0 gives 250 and fade 53 gives 1. Fade 54 gives 0.729,
            // which truncates to 0, so the particles vanish on the 55th step.
            byte alpha = (byte)(-Mathf.Pow(fade-63,3)/1000);

            for(int j=0;j<m_Particles.Length;j++){
                m_Particles[j].color =new Color32(m_Particles[j].startColor.r,m_Particles[j].startColor.g,m_Particles[j].startColor.b,alpha);
            }

            this.GetComponent<ParticleSystem>().SetParticles(m_Particles,i);

            fade++;

            if(alpha<=0){
                this.transform.parent.GetComponent<visionManagerScript>().fogParticlesList[tile-1].Remove(this.gameObject);
                Destroy(this.gameObject);
            }
        }
    }

    public void Delete(){
            this.transform.parent.GetComponent<visionManagerScript>().fogParticlesList[tile-1].Remove(this.gameObject);
            Destroy(this.gameObject);
    }

}
