/*
 * Tracks whether the add-in is switched on. Enabled is the enum's first member, so a new instance
 * starts enabled until Disable is called.
 */
namespace RapidTest.Addin
{
    internal class AddinState
    {
        private State _state;

        public bool Enabled
        {
            get
            {
                return _state == State.Enabled;
            }
        }

        public void Disable()
        {
            _state = State.Disabled;
        }
        
        public void Enable()
        {
            _state = State.Enabled;
        }

        private enum State
        {
            Enabled,
            Disabled
        }
    }
}
