namespace RapidTest.Addin
{
    internal class AddinState
    {
        private ESState _state;

        public bool Enabled
        {
            get
            {
                return _state == ESState.Enabled;
            }
        }

        public void Disable()
        {
            _state = ESState.Disabled;
        }
        
        public void Enable()
        {
            _state = ESState.Enabled;
        }

        private enum ESState
        {
            Enabled,
            Disabled
        }
    }
}
