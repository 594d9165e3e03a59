/*
 * Once IsHeldFirstTime reports true, hands weaponPrefab to the Marine on its tile and calls
 * ShowMessagesAndCleanup.
 */
using UnityEngine;

public class UnlockWeapon : MapPickup
{
    public Weapon weaponPrefab;

    void Update()
    {
        if (IsHeldFirstTime())
        {
            Marine m = GetTile().occupiesMe as Marine;

            m.PickupNewWeapon(weaponPrefab);

            ShowMessagesAndCleanup();
        }
    }
}
