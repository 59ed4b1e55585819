/*
 * Fires the "Ragdoll" event when a collision begins with an object whose layer is in the mask,
 * optionally only when a contact normal points a chosen way in this object's local axes.
 */
using UnityEngine;

public class KillOnCollision : MonoBehaviour
{
    public enum KillDirection { All, Top, Bot, Left, Right };

    public LayerMask layerMask;
    public KillDirection direction;

    void OnCollisionEnter(Collision col)
    {
        // Stays true unless the direction test passes; All skips the test entirely.
        bool ignoreHit = true;

        if (direction == KillDirection.All)
        {
            ignoreHit = false;
        }
        else
        {
            // going throw all returned contact points
            var j = 0;
            foreach (var contactPoint in col.contacts)
            {
                // The contact normal is expressed in local axes, so the test follows the object's
                // rotation: with the object turned 180 degrees about z, a world normal of (0,1,0)
                // becomes local y -1 and passes Top.
                var inverse = transform.InverseTransformVector(contactPoint.normal);
                Debug.Log("contact[" + j + "] normal: " + contactPoint.normal + " inverse: " + inverse);
                j++;
                if (direction == KillDirection.Top && inverse.y < 0)
                {
                    ignoreHit = false;
                    break;
                }
				else if (direction == KillDirection.Bot && inverse.y > 0)
                {
                    ignoreHit = false;
                    break;
                }
                else if (direction == KillDirection.Left && inverse.x > 0)
                {
                    ignoreHit = false;
                    break;
                }
                else if (direction == KillDirection.Right && inverse.x < 0)
                {
                    ignoreHit = false;
                    break;
                }
            }
        }

        if (ignoreHit == true)
            return;

        // checks if object or colliding with player/bike
        if ((layerMask.value & (1 << col.gameObject.layer)) > 0)
            EventManager.TriggerEvent("Ragdoll");
    }
}
