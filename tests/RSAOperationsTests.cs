/*
 * Round-trip, header, empty-input and number-theory tests run RSAOperations against one fixed key
 * built from the Mersenne primes 2^127−1 and 2^107−1, with public exponent 65537. xUnit builds a
 * new class instance for each test, so every test gets fresh keys and an unused RSAOperations.
 * Every test that touches disk writes temp files and deletes them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Numerics;
using Xunit;

namespace WpfRSA {
    public class RSAOperationsTests {
        private static readonly BigInteger p = BigInteger.Pow( 2, 127 ) - 1;
        private static readonly BigInteger q = BigInteger.Pow( 2, 107 ) - 1;
        /// <summary>
        /// The product lies between 2^233 and 2^234, so ToByteArray gives 30 bytes.
        /// </summary>
        private static readonly BigInteger modulus = p * q;
        private static readonly BigInteger totient = ( p - 1 ) * ( q - 1 );

        private readonly RSAOperations rsaOp = new RSAOperations( );
        private readonly KeyClass publicKey = new KeyClass( false ) { Key = 65537, Modulus = modulus };
        private readonly KeyClass privateKey = new KeyClass( true ) { Modulus = modulus };

        public RSAOperationsTests( ) {
            // The private exponent is derived here, in the constructor, so it exists before any
            // test body runs.
            privateKey.Key = rsaOp.ModInverse( 65537, totient );
        }

        private static BackgroundWorker NewWorker( ) {
            return new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        }

        [Theory]
        [InlineData( 3, 5 )]
        [InlineData( 3, 0 )]
        public void EncryptThenDecryptGivesTheFileBack( int blocks, int extra ) {
            // The modulus byte length minus two, 30 − 2 = 28 here, is the plaintext block size the
            // encryption is checked against.
            int block = modulus.ToByteArray( ).Length - 2;
            // With extra 5 the file is 89 bytes with a short last block; with extra 0 it is 84
            // bytes, exactly three full blocks.
            byte[] data = new byte[ blocks * block + extra ];
            // A fixed seed keeps the data the same on every run.
            new Random( 1 ).NextBytes( data );
            string plain = Path.GetTempFileName( ), ecr = Path.GetTempFileName( ), back = Path.GetTempFileName( );
            try {
                File.WriteAllBytes( plain, data );
                rsaOp.FileEncrypt( NewWorker( ), new FileInfo( plain ), new FileInfo( ecr ), publicKey, privateKey );
                rsaOp.FileDecrypt( NewWorker( ), new FileInfo( ecr ), new FileInfo( back ), privateKey );
                Assert.Equal( data, File.ReadAllBytes( back ) );
            } finally {
                File.Delete( plain );
                File.Delete( ecr );
                File.Delete( back );
            }
        }

        [Fact]
        public void EncryptStoresTheLastBlockLengthOfAFileOver2GB( ) {
            // 2^31 + 1 is past int.MaxValue, so the stored last-block length must be computed
            // without int overflow: (2^31 + 1) mod 28 = 17.
            long size = ( 1L << 31 ) + 1;
            string plain = Path.GetTempFileName( ), ecr = Path.GetTempFileName( );
            try {
                using( FileStream stream = File.OpenWrite( plain ) )
                    stream.SetLength( size );
                BackgroundWorker worker = NewWorker( );
                worker.CancelAsync( ); // the header is written before the first block
                rsaOp.FileEncrypt( worker, new FileInfo( plain ), new FileInfo( ecr ), publicKey, privateKey );
                using( BinaryReader reader = new BinaryReader( File.OpenRead( ecr ) ) )
                    Assert.Equal( size % ( modulus.ToByteArray( ).Length - 2 ), reader.ReadInt32( ) );
            } finally {
                File.Delete( plain );
                File.Delete( ecr );
            }
        }

        [Fact]
        public void EncryptingAnEmptyFileThrows( ) {
            string plain = Path.GetTempFileName( ), ecr = Path.GetTempFileName( );
            try {
                // GetTempFileName creates the file with zero bytes, so the input is empty.
                Assert.Throws<ArgumentException>( ( ) => rsaOp.FileEncrypt( NewWorker( ), new FileInfo( plain ), new FileInfo( ecr ), publicKey, privateKey ) );
            } finally {
                File.Delete( plain );
                File.Delete( ecr );
            }
        }

        [Fact]
        public void MillerRabinTestTellsPrimesFromComposites( ) {
            Assert.True( rsaOp.MillerRabinTest( p, 40 ) );
            Assert.False( rsaOp.MillerRabinTest( modulus, 40 ) );
            // 561 is a Carmichael number, which fools a plain Fermat test but must fail
            // Miller–Rabin.
            Assert.False( rsaOp.MillerRabinTest( 561, 40 ) );
        }

        [Fact]
        public void ModInverseGivesTheInverse( ) {
            // e·d ≡ 1 (mod totient) is what makes d undo e.
            Assert.Equal( BigInteger.One, 65537 * privateKey.Key % totient );
        }

        [Fact]
        public void GetRandomSmallerThanStaysInRange( ) {
            BigInteger bound = 300;
            // A thousand draws give many chances to hit an out-of-range value.
            for( int i = 0; i < 1000; i++ ) {
                BigInteger value = rsaOp.GetRandomSmallerThan( bound );
                Assert.InRange( value, BigInteger.Zero, bound - 1 );
            }
        }

        [Fact]
        public void ClearEmptiesTheKeyAndTellsTheKeyBox( ) {
            List<string> changed = new List<string>( );
            publicKey.PropertyChanged += ( sender, e ) => changed.Add( e.PropertyName );
            publicKey.Clear( );
            Assert.True( publicKey.IsEmpty );
            Assert.Equal( "Not Set", publicKey.KeyText );
            Assert.Contains( "KeyText", changed );
        }
    }
}
