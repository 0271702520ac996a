/*
 * Declares the mode enum, whose four values name what the program is currently doing.
 */
using System.Windows;

namespace WpfRSA {
    public enum mode { free, key_searching, encrypting, decrypting }
}
