using UnityEngine;

// Marks the enemy's weapon, whose collider EnemyAttack switches
public class EnemyWeapon : MonoBehaviour
{
}
