/*
 * Holds a key number with its modulus and a private flag, and raises PropertyChanged so bound
 * views refresh. Setting Key notifies KeyText and KeySize, while setting Modulus notifies only
 * KeyText. A zero Key counts as empty and displays as "Not Set", whatever the modulus is.
 */
using System;
using System.Numerics;
using System.ComponentModel;
using System.Xml.Serialization;

namespace WpfRSA {
    [Serializable()]
    public class KeyClass : INotifyPropertyChanged {
        private BigInteger _Key;
        private BigInteger _Modulus;
        private bool isPrivate;

        public KeyClass( bool IsPrivate ) {
            // Clear raises change events here, but no handler can be attached yet, so they reach
            // no one.
            Clear( );
            this.IsPrivate = IsPrivate;
        }

        public BigInteger Key { 
            get {
                return _Key;
            }
            set {
                _Key = value;
                OnPropertyChanged( "KeyText" );
                OnPropertyChanged( "KeySize" );
            }
        }

        public string KeyText {
            get {
                return ToString( );
            }
        }

        public int KeySize {
            get {
                if( Key == BigInteger.Zero )
                    return 0;
                byte[] bytes = Key.ToByteArray( );
                // ToByteArray is little-endian two's complement, so 255 yields [0xFF, 0x00];
                // dropping that zero sign byte gives 8 bits, not 16, and sizes round up to whole
                // bytes.
                return ( bytes[ bytes.Length - 1 ] == 0 ? bytes.Length - 1 : bytes.Length ) * 8; //without the sign byte
            }
        }

        public bool IsPrivate { get => isPrivate; set => isPrivate = value; }

        public bool IsEmpty {
            get {
                return Key == BigInteger.Zero;
            }
        }

        public BigInteger Modulus {
            get {
                return _Modulus;
            }
            set {
                _Modulus = value;
                OnPropertyChanged( "KeyText" );
            }
        }

        public void Clear( ) {
            Key = BigInteger.Zero;
            Modulus = BigInteger.Zero;
        }

        public override string ToString( ) {
            // Key 17 with modulus 3233 shows as "17@3233".
            return Key == BigInteger.Zero ? "Not Set" : Key.ToString( ) + "@" + Modulus.ToString( );
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged( string name ) {
            // Copying to a local keeps the null check and the call on the same delegate if a
            // subscriber leaves in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if( handler != null ) {
                handler( this, new PropertyChangedEventArgs( name ) );
            }
        }
    }
}
