/*
 * Turns a magazine held in a secondary magazine slot into a shoulder stock. While the slot holds a
 * magazine, the firearm gets Point_Stock as its stock position and the listed objects are hidden.
 * A magazine grabbed by a hand is ejected from the slot. These changes apply only on the frame the
 * stocked state flips, tracked in _wasStocked.
 */
using FistVR;
using UnityEngine;

public class MagazineStock : MonoBehaviour
{
    [Header("References")]
    public FVRFireArm Weapon;
    public Transform Point_Stock;

    [Header("Objects to disable when stocked")]
    public GameObject[] ObjectsToDisableWhenStocked;

    private bool _wasStocked = false;

    public int SecondarySlotIndex = 0;

    void Update()
    {
        // SecondarySlotIndex must address an existing entry of SecondaryMagazineSlots.
        FVRFireArm.SecondaryMagazineSlot slot = Weapon.SecondaryMagazineSlots[SecondarySlotIndex];

        // Eject the magazine from this slot once a hand takes hold of it
        if (slot.Magazine != null && slot.Magazine.m_hand != null)
            Weapon.EjectSecondaryMagFromSlot(SecondarySlotIndex, true);

        bool isStocked = slot.Magazine != null;
        // Returning early when nothing changed keeps the stock and object states from being
        // rewritten every frame.
        if (isStocked == _wasStocked) return;
        _wasStocked = isStocked;

        if (isStocked)
        {
            Weapon.StockPos = Point_Stock;
            Weapon.HasActiveShoulderStock = true;
        }
        else
        {
            Weapon.StockPos = null;
            Weapon.HasActiveShoulderStock = false;
        }

        for (int i = 0; i < ObjectsToDisableWhenStocked.Length; i++)
        {
            if (ObjectsToDisableWhenStocked[i] != null)
                ObjectsToDisableWhenStocked[i].SetActive(!isStocked);
        }
    }
}
