/*
 * Once per physics step, this releases a handgun's slide when a magazine holding at least one
 * round is inserted while the slide is at or past its locked position. It does this by imparting a
 * firing impulse to the slide. The wasLoaded latch limits this to one impulse per loaded magazine.
 * The latch resets only when the magazine is empty or removed, or when no handgun was found.
 */
using UnityEngine;
using FistVR;

namespace BepInEx.Plugin.AdditionalEvents
{
    class AutoReleaseOnMagLoad : MonoBehaviour
    {
        private FVRFireArm weapon;
        private Handgun handgun;
        /// <summary>
        /// Latch set after one impulse; while it is true, a loaded magazine with the slide back
        /// triggers nothing more.
        /// </summary>
        private bool wasLoaded = false;

        public void Start()
        {
            weapon = GetComponent<FVRFireArm>();

            if (weapon == null)
            {
                return;
            }

            // A component on a non-handgun firearm leaves handgun null, so FixedUpdate only keeps
            // clearing the latch.
            if (weapon is Handgun)
            {
                handgun = weapon as Handgun;
            }
            else
            {
                return;
            }
        }

        public void FixedUpdate()
        {
            if (handgun != null)
            {
                if (weapon.Magazine != null)
                {
                    if (weapon.Magazine.HasARound())
                    {
                        // This relies on the SlidePos enum order: any position at or beyond Locked
                        // counts as held back.
                        if (handgun.Slide.CurPos >= HandgunSlide.SlidePos.Locked) // if the slide is held back when a loaded magazine goes in, let the slide go
                        {
                            if (!wasLoaded)
                            {
                                handgun.Slide.ImpartFiringImpulse(); // yeet it with force
                                wasLoaded = true;
                            }
                        }
                    }
                    else
                    {
                        wasLoaded = false;
                    }
                }
                else
                {
                    wasLoaded = false;
                }
            }
            else
            {
                wasLoaded = false;
            }
        }
    }
}
