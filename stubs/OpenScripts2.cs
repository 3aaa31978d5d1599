// Small working replacement for the OpenScripts2 mod (namespace OpenScripts2): a movable part whose
// state the host sets as the hand moves it.
using FistVR;

namespace OpenScripts2
{
    public class MovableObjectPart : FVRInteractiveObject
    {
        public enum E_State { Open, Mid, Closed }

        public E_State State;
    }
}
