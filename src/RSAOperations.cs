/*
 * Encrypts and decrypts files with RSA in fixed-size blocks chained by XOR, and provides
 * number-theory helpers: a random value below a bound, a modular inverse and a Miller-Rabin test.
 * FileEncrypt writes a 4-byte count of the bytes in the final chunk. It then writes, for each
 * chunk, a flag byte and a ciphertext block as wide as the modulus's byte array, and FileDecrypt
 * reads that exact layout back. Both start the chain from modulus / 2 + 1 and carry the previous
 * ciphertext block forward, so their loops must stay in step.
 */
using System;
using System.Text;
using System.Numerics;
using System.IO;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Windows;

namespace WpfRSA {
    public class RSAOperations {
        /// <summary>
        /// Shared by GetRandomSmallerThan and MillerRabinTest for random bytes.
        /// </summary>
        public RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider( );
        /// <summary>
        /// Only picks the byte length of Miller-Rabin witnesses.
        /// </summary>
        private Random random = new Random( );

        public void FileDecrypt( BackgroundWorker worker, FileInfo src, FileInfo dest, KeyClass privateKey ) {

            int read = 0;

            long size = src.Length;

            if( size == 0 )
                throw new ArgumentException( "Size of the source file cannot be zero!" );

            int moduloSize = privateKey.Modulus.ToByteArray( ).Length;
            // The extra trailing byte stays zero, so each block read into group becomes a
            // non-negative BigInteger.
            byte[] group = new byte[ moduloSize + 1 ];
            BigInteger y;
            BigInteger B;

            group[ moduloSize ] = 0;

            byte[] decryptedBlock = new byte[ moduloSize + 1 ];

            byte[] bytesCBC = new byte[ moduloSize ]; //for CBC to not have negative y

            byte[] bs = ( ( privateKey.Modulus / 2 ) + 1 ).ToByteArray( );
            Array.Copy( bs, bytesCBC, bs.Length );
            for( int i = bs.Length; i < bytesCBC.Length; i++ )
                bytesCBC[ i ] = 0;
            BigInteger last = new BigInteger( bytesCBC );

            using( FileStream SourceStream = src.OpenRead( ) )
            using( FileStream DestStream = dest.Create( ) ) {
                BinaryReader reader = new BinaryReader( SourceStream );

                // The encryptor stores size % (moduloSize - 2), which is zero when the last chunk
                // is full, so zero is mapped back to a full chunk.
                int sizeLast = ( reader.ReadInt32( ) % ( moduloSize - 2 ) );
                if( sizeLast == 0 )
                    sizeLast = moduloSize - 2;

                // Counts the bytes left after the header; each block consumes its flag byte plus
                // moduloSize ciphertext bytes.
                long Length = size - 4; //because it will read 4 bytes
                long byteProcessed = 0;

                // Every block is preceded by its flag, so the first flag is read before the loop.
                int paddingByte = SourceStream.ReadByte( );

                while( !worker.CancellationPending && ( read = SourceStream.Read( group, 0, moduloSize ) ) != 0 ) {
                    byteProcessed += read;
                    B = new BigInteger( group );
                    // Flag 1 means the encryptor XORed the chunk with the previous ciphertext
                    // block, so that XOR is undone after decryption; last is set to the ciphertext
                    // B, matching the encryptor's last = y.
                    if( paddingByte == 1 )
                        y = ( BigInteger.ModPow( B, privateKey.Key, privateKey.Modulus ) ^ last );
                    else
                        y = BigInteger.ModPow( B, privateKey.Key, privateKey.Modulus );
                    last = B;
                    bs = y.ToByteArray( );
                    try {
                        Array.Copy( bs, decryptedBlock, bs.Length );

                    } catch ( Exception x) {
                        MessageBox.Show(x.ToString());
                    }
                    for( int i = bs.Length; i < decryptedBlock.Length; i++ )
                        decryptedBlock[ i ] = 0;
                    try {
                        // Subtracting read + 1 reaches zero only on the final block, which then
                        // writes just sizeLast bytes. Example: modulus bytes 130, plaintext 300
                        // bytes gives chunks 128, 128, 44 and a file of 4 + 3 × 131 = 397, so
                        // Length goes 393, 262, 131, 0.
                        DestStream.Write( decryptedBlock, 0, ((Length -= read + 1) == 0 ? sizeLast : moduloSize - 2 ) ); //deliberate side effect
                    } catch(Exception x) {
                        MessageBox.Show(x.ToString());
                        throw;
                    }

                    // A next flag byte exists only while data remains.
                    if( Length != 0 )
                        paddingByte = SourceStream.ReadByte( );


                    worker.ReportProgress( (int) ( byteProcessed * 100 / size ) );
                }
            }
        }

        public void FileEncrypt( BackgroundWorker worker, FileInfo src, FileInfo dest, KeyClass publicKey, KeyClass privateKey ) {
            int read = 0;
            long size = src.Length;

            if( size == 0 )
                throw new ArgumentException( "Size of the source file cannot be zero!" );

            // Chunks are two bytes narrower than the modulus's byte array, so even an unchained
            // chunk is always below the modulus.
            int moduloSizeMinusTwo = publicKey.Modulus.ToByteArray( ).Length - 2;
            byte[] group = new byte[ moduloSizeMinusTwo + 1 ];
            group[ moduloSizeMinusTwo ] = 0;
            // Every ciphertext is written at the full modulus byte width, zero-padded, so the
            // decryptor can read fixed-size blocks.
            byte[] CBC = new byte[ moduloSizeMinusTwo + 2 ];
            byte[] bytesCBC = new byte[ moduloSizeMinusTwo + 2 ];
            byte[] bs = ( publicKey.Modulus / 2 + 1 ).ToByteArray( );
            Array.Copy( bs, bytesCBC, bs.Length );
            for( int i = bs.Length; i < bytesCBC.Length; i++ )
                bytesCBC[ i ] = 0;
            BigInteger last = new BigInteger( bytesCBC );
            BigInteger group2;
            BigInteger y;

            // Zero when the file size is an exact multiple of the chunk size.
            int sizeLast = (int) ( size % moduloSizeMinusTwo );

            using( FileStream SourceStream = src.OpenRead( ) )
            using( FileStream DestStream = dest.Create( ) ) {
                BinaryWriter writer = new BinaryWriter( DestStream );
                writer.Write( sizeLast );

                long byteProcessed = 0;
                while( !worker.CancellationPending && ( read = SourceStream.Read( group, 0, moduloSizeMinusTwo ) ) != 0 ) {
                    byteProcessed += read;
                    // A short final chunk is zero-padded so stale bytes from the previous chunk
                    // are not encrypted.
                    if( read != moduloSizeMinusTwo )
                        for( int i = read; i < moduloSizeMinusTwo; i++ )
                            group[ i ] = 0;
                    group2 = new BigInteger( group ) ^ last; // Cipher block chaining
                    // A chained value at or above the modulus could not be recovered, so the raw
                    // chunk is encrypted instead and flag 0 tells the decryptor to skip the XOR.
                    if( group2 >= publicKey.Modulus ) {
                        group2 = new BigInteger( group );
                        DestStream.WriteByte( 0 );
                    } else
                        DestStream.WriteByte( 1 );
                    y = BigInteger.ModPow( group2, publicKey.Key, publicKey.Modulus );
                    if( y >= publicKey.Modulus ) {
                        MessageBox.Show( "FATAL" );
                    }
                    last = y;
                    bs = y.ToByteArray( );
                    Array.Copy( bs, CBC, bs.Length );
                    for( int i = bs.Length; i < CBC.Length; i++ )
                        CBC[ i ] = 0;
                    DestStream.Write( CBC, 0, CBC.Length );
                    worker.ReportProgress( (int) ( byteProcessed * 100 / size ) );
                }
            }
        }

        /// <summary>
        /// Uses rejection sampling. The top byte is masked to the smallest all-ones pattern
        /// covering the bound's top byte (top byte 5 gives mask 7), so few draws are rejected. For
        /// a positive bound that byte has its high bit clear, so the result is non-negative.
        /// </summary>
        public BigInteger GetRandomSmallerThan( BigInteger bound ) {
            byte[] b = bound.ToByteArray( );
            int length = b.Length;
            byte byteBound = b[ length - 1 ];

            int mask = 0; //Mask to constrain the maximum value

            while( mask < byteBound ) {
                mask = ( mask << 1 ) + 1;
            }

            while( true ) {
                rng.GetBytes( b );
                b[ length - 1 ] &= (byte)mask; //Constrain the maximum value of the group, otherwise extremely costly while cycle
                BigInteger output = new BigInteger( b );
                if( output < bound )
                    return output;
            }
        }

        /// <summary>
        /// Extended Euclid in which q carries the coefficient of the original a. Example: a = 3,
        /// modulus = 7 ends with q = -2, returning (-2 + 7) % 7 = 5, and 3 × 5 = 15 ≡ 1. Adding
        /// modulus brings a negative coefficient into range.
        /// </summary>
        public BigInteger ModInverse( BigInteger a, BigInteger modulus ) {
            //modified euclid
            BigInteger b = modulus;
            BigInteger d = 1;
            BigInteger x = 0;
            BigInteger q = 0;
            BigInteger y = 1;
            while( a != 0 ) {
                BigInteger x1 = b / a;
                BigInteger x2 = b % a;
                BigInteger y1 = q - x1 * d;
                BigInteger y2 = y - x1 * d;
                q = d;
                y = x;
                d = y1;
                x = y2;
                b = a;
                a = x2;
            }
            return ( q + modulus ) % modulus;
        }

        public bool MillerRabinTest( BigInteger p, int factor ) {
            // Splits p - 1 into an odd m times 2^k by halving; for p = 13, m = 3 and k = 2.
            // Assumes an odd p.
            BigInteger m = p - 1;
            BigInteger k = 1;
            while( ( m = m / 2 ).IsEven ) {
                k++;
            }

            BigInteger a;
            while( factor > 0 ) {
                int l = 0;
                do {

                    // The witness length runs from one byte to the length of p's byte array;
                    // values outside 1..p-1, including negatives from a set high bit, are redrawn.
                    while( ( l = random.Next( p.ToByteArray( ).Length + 1 ) ) == 0 )
                        ;

                    byte[] randomBytes = new byte[ l ];
                    rng.GetBytes( randomBytes );
                    a = new BigInteger( randomBytes );
                } while( a < 1 || a > p - 1 );



                BigInteger R = BigInteger.ModPow( a, m, p );

                //Early exit. If R == 1 then the congruence is true, as also with R = -1, the rest of the algorithm doesn't change anything.
                if( R == 1 || R == p - 1 ) {
                    factor--;
                    continue;
                }

                bool isProbablePrime = false;
                // Reaching 1 by squaring without passing p - 1 exposes a nontrivial square root of
                // 1, so p is composite. Reaching p - 1 passes this round, and factor counts the
                // rounds still to pass.
                for( BigInteger r = 1; r <= k; r++ ) {
                    R = BigInteger.ModPow( R, 2, p );

                    if( R == 1 )
                        return false;

                    if( R == p - 1 ) {
                        isProbablePrime = true;
                        break;
                    }
                }

                if( !isProbablePrime )
                    return false;

                factor--;
            }
            return true;
        }

    }
}
