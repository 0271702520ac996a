// Stand-in for WPF's System.Windows.MessageBox, which can't load off Windows: the tests compile RSAOperations.cs against it.
namespace System.Windows {
    public static class MessageBox {
        public static void Show( string text ) {
            Console.WriteLine( text );
        }
    }
}
