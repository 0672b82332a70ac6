using System.Collections.Generic;
using System.Windows.Input;

namespace Soccer_World_Cup.Components
{
    /// <summary>
    /// Tracks which keys are currently held; a key appears in the list at most once because
    /// UpdateKeyState only adds it when it is not already present.
    /// </summary>
    public static class KeyboardUtility
    {
        private static List<Key> _keyState = new List<Key>();

        /// <summary>
        /// Set the specified key to pressed.
        /// </summary>
        public static void KeyDown( Key key )
        {
            UpdateKeyState( key, true );
        }

        /// <summary>
        /// Set the specified key to released.
        /// </summary>
        public static void KeyUp( Key key )
        {
            UpdateKeyState( key, false );
        }

        /// <summary>
        /// Determine if the specified key is pressed.
        /// </summary>
        public static bool IsKeyDown( Key key )
        {
            return _keyState.Contains( key );
        }

        /// <summary>
        /// Update the key state, searching from the back for the specified key.
        /// </summary>
        private static void UpdateKeyState( Key key, bool down )
        {
            // Repeated KeyDown events for a held key find the existing entry and return, so no
            // duplicates build up; KeyUp for a key never pressed does nothing.
            for ( int i = _keyState.Count - 1; i >= 0; i-- )
            {
                if ( _keyState[i] == key )
                {
                    if ( down == false )
                        _keyState.RemoveAt( i );

                    return;
                }
            }

            if ( down == true )
            {
                _keyState.Add( key );
            }
        }
    }
}
