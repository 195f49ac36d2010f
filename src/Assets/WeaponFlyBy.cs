using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
[RequireComponent(typeof(AudioSource))]
public class WeaponFlyBy : MonoBehaviour {
    public AudioSource m_audioSource;
    public Collider m_thisCollider;

    void OnTriggerEnter(Collider other) {
        BaseWeapon bw = other.gameObject.GetComponent<BaseWeapon>();
        if(bw != null && bw.m_flybyClip != null) {
            // Weapons that have a flyby clip play it as they pass through the trigger sphere.
            m_audioSource.PlayOneShot(bw.m_flybyClip);
        } else {
            // this will exclude players and AI, since they don't have a base weapon.
            Physics.IgnoreCollision(other, m_thisCollider);
        }
    }
}
