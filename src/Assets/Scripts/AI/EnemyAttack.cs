/*
 * Switches the collider on the enemy's weapon child on and off. It caches that collider in Awake,
 * so the weapon child must already exist then.
 */
using UnityEngine;

public class EnemyAttack : MonoBehaviour
{
    private Collider _weaponCollider;

    private void Awake()
    {
        _weaponCollider = GetComponentInChildren<EnemyWeapon>().GetComponent<Collider>();
    }

    public void EnableWeaponCollider()
    {
        _weaponCollider.enabled = true;
    }

    public void DisableWeaponCollider()
    {
        _weaponCollider.enabled = false;
    }
}
