/*
 * A pooled sound player: each spawn plays a random listed clip, or its own clip if none are
 * listed, at a random pitch, then returns itself to the pool after the source clip's length plus
 * 0.1 s.
 */
using System.Collections;
using ELRITRA.Extensions;
using ELRITRA.PoolingSystem;
using UnityEngine;

public class SFXOneShot : MonoBehaviour, ELRITRA.PoolingSystem.IPoolable
{
    public float minPitch = 0.9f;
    public float maxPitch = 1.1f;

    AudioSource m_source;
    public AudioSource source => m_source ?? (m_source = GetComponent<AudioSource>());

    public AudioClip[] clips;

    public void OnObjectSpawned()
    {
        gameObject.SetActive(true);
        // The default range gives a pitch between 0.9 and 1.1.
        source.pitch = Random.Range(minPitch, maxPitch);

        if(clips.Length > 0)
        {
            source.PlayOneShot(clips.GetRandom());
        }
        else
        {
            source.PlayOneShot(source.clip);
        }
        StartCoroutine(Despawn());
    }

    public void OnObjectPooled()
    {
        source.Stop();
    }

    public void PlayClip(AudioClip clip)
    {
        source.Stop();
        // Cancels the earlier return timer, so the wait restarts for the new clip.
        StopAllCoroutines();
        source.clip = clip;
        source.pitch = Random.Range(minPitch, maxPitch);
        source.PlayOneShot(source.clip);        
        StartCoroutine(Despawn());
    }

    IEnumerator Despawn()
    {
        yield return new WaitForSeconds(source.clip.length + 0.1f);        
        ObjectPooler.ReturnToPool(gameObject);
    }
}
