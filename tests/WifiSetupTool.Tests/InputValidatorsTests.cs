/*
 * Pins down the lengths and character sets that the WEP and pre-shared key validators accept or
 * refuse.
 */
using Jalrovik.CSharp.Common.ViewModelHelpers;
using Xunit;

namespace WifiSetupTool.Tests
{
    public class InputValidatorsTests
    {
        [Fact]
        public void WepKeys_AsciiOf5Or13_HexOf10Or26()
        {
            InputValidators validators = new InputValidators();
            // 5 or 13 ASCII characters, including punctuation, and 10 or 26 hex digits are the
            // accepted WEP key forms.
            Assert.True(validators.WEPValidator("ab!de"));
            Assert.True(validators.WEPValidator("ab!defghijklm"));
            Assert.True(validators.WEPValidator("0123456789"));
            Assert.True(validators.WEPValidator("0123456789abcdef0123456789"));

            Assert.False(validators.WEPValidator("ab!d"));
            // Ten characters that are not hex digits fail, so length 10 is accepted only as hex.
            Assert.False(validators.WEPValidator("ghijklmnop"));
            Assert.False(validators.WEPValidator("0123456789abcdef0123456789a"));
            // é is outside ASCII, so this five-character key still fails.
            Assert.False(validators.WEPValidator("caf\u00e9!"));
        }

        [Fact]
        public void PresharedKeys_AsciiOf8To63_HexOf64()
        {
            InputValidators validators = new InputValidators();
            Assert.True(validators.PresharedKeyValidator("secret!!"));
            Assert.True(validators.PresharedKeyValidator(new string('x', 63)));
            // 64 characters pass only as hex digits; 64 'x' characters fail below.
            Assert.True(validators.PresharedKeyValidator(new string('a', 64)));

            Assert.False(validators.PresharedKeyValidator("secret!"));
            Assert.False(validators.PresharedKeyValidator(new string('x', 64)));
            // 65 characters are too long in either form.
            Assert.False(validators.PresharedKeyValidator(new string('a', 65)));
            Assert.False(validators.PresharedKeyValidator("secret-caf\u00e9"));
        }
    }
}
