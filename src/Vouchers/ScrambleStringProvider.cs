/*
 * Packs a voucher request's manufacturer, ET serial number and service tag, plus a shared seed,
 * into one string, and parses such a string back. The layout starts with a one-digit header
 * algorithm id at index 0. Four two-digit field lengths follow at indexes 1–8, in the order that
 * algorithm names, and a one-digit package algorithm id sits at index 9. From index 10 the four
 * fields' characters are interleaved one per round, in a pattern chosen by the package algorithm.
 * Both directions keep their working state in instance fields, so calls on one instance must not
 * overlap.
 */
using System;
using System.Globalization;
using System.Text;

namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    public class ScrambleStringProvider : IScrambleStringProvider
    {
        /// <summary>
        /// Scrambling appends into this buffer. UnScrambledString and ReverseUnScrambleAlgorithm
        /// replace it with new instances, so it always holds whatever the most recent call worked
        /// on.
        /// </summary>
        private StringBuilder _builder;
        /// <summary>
        /// Remaining-length counters. The UnScrambleAlgorithm helpers fill them from the header,
        /// and the payload readers count them down to zero as characters are taken. They are
        /// therefore spent after one unscramble and are only valid after ReadHeaderData.
        /// </summary>
        private Int32 _manufacturerStringLength;
        private Int32 _ETSerialNumberStringLength;
        private Int32 _serviceTagStringLength;
        /// <summary>
        /// Start of the payload: 1 header id digit + 4 lengths × 2 digits + 1 package id digit =
        /// 10.
        /// </summary>
        private const Int32 _packetStartingIndex = 10;
        /// <summary>
        /// The seed passed to UnScrambledString. It is checked first against the length read from
        /// the header and later against the seed recovered from the payload.
        /// </summary>
        private String _sharedSeed;
        private Int32 _sharedSeedStringLength;
        /// <summary>
        /// Both algorithm fields are read back from the header during unscrambling and are only
        /// used within that call.
        /// </summary>
        private VoucherHeaderAlgorithm _voucherHeaderAlgorithm;
        private VoucherPackageAlgorithm _voucherPackageAlgorithm;

        public ScrambleStringProvider()
        {
            _builder = new StringBuilder();
        }

        public string GetScrambledString(VoucherRequest voucherRequest, string sharedSeed)
        {
            // Random.Next excludes its upper bound, so each index runs from 1 to one less than the
            // number of enum names. Each index is then cast straight to its enum, and a value
            // without a matching case makes GenerateHeader or GeneratePacket throw
            // NotImplementedException.
            var random = new Random();
            var headerAlgorithmIndex = random.Next(1, Enum.GetNames(typeof(VoucherHeaderAlgorithm)).Length);
            var packageAlgorithmIndex = random.Next(1, Enum.GetNames(typeof(VoucherPackageAlgorithm)).Length);

            VoucherHeaderAlgorithm voucherHeaderAlgorithm = (VoucherHeaderAlgorithm)headerAlgorithmIndex;
            VoucherPackageAlgorithm voucherPackageAlgorithm = (VoucherPackageAlgorithm)packageAlgorithmIndex;

            return GetScrambledString(voucherRequest, sharedSeed, voucherHeaderAlgorithm, voucherPackageAlgorithm);
        }

        /// <summary>
        /// Writes header and packet into the shared builder and returns the whole result. A fixed
        /// algorithm pair gives repeatable output for the same inputs, unlike the overload above.
        /// </summary>
        public string GetScrambledString(VoucherRequest voucherRequest, string sharedSeed, VoucherHeaderAlgorithm voucherHeaderAlgorithm, VoucherPackageAlgorithm voucherPackageAlgorithm)
        {
            // The builder keeps text from any earlier call. Clearing it makes the header id land
            // at index 0, where ReadHeaderData expects it.
            _builder.Clear();

            // The header must be written before the packet. The package id only lands at index 9
            // if all four lengths were written as two digits.
            GenerateHeader(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
            GeneratePacket(voucherPackageAlgorithm, voucherRequest, sharedSeed);

            return _builder.ToString();
        }

        /// <summary>
        /// Dispatches on the header algorithm. Each case appends its id and four lengths, and the
        /// return value is the builder's entire content, which GetScrambledString ignores.
        /// </summary>
        public string GenerateHeader(VoucherHeaderAlgorithm voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {

            switch (voucherHeaderAlgorithm)
            {
                case VoucherHeaderAlgorithm.ManufacturerETSerialNumberServiceTagSecret:
                    return ManufacturerETSerialNumberServiceTagSecretAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithm.ManufacturerServiceTagSecretETSerialNumber:
                    return ManufacturerServiceTagSecretETSerialNumberAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithm.ETSerialNumberManufacturerSecretServiceTag:
                    return ETSerialNumberManufacturerSecretServiceTagAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithm.ETSerialNumberServiceTagManufacturerSecret:
                    return ETSerialNumberServiceTagManufacturerSecretAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithm.SecretManufacturerETSerialNumberServiceTag:
                    return SecretManufacturerETSerialNumberServiceTagAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithm.SecretETSerialNumberManufacturerServiceTag:
                    return SecretETSerialNumberManufacturerServiceTagAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithm.ServiceTagManufacturerETSerialNumberSecret:
                    return ServiceTagManufacturerETSerialNumberSecretAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithm.ServiceTagETSerialNumberSecretManufacturer:
                    return ServiceTagETSerialNumberSecretManufacturerAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithm.ManufacturerSecretETSerialNumberServiceTag:
                    return ManufacturerSecretETSerialNumberServiceTagAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                default:
                    throw new NotImplementedException();
            }

        }

        /// <summary>
        /// Dispatches on the package algorithm, appending its id and the interleaved field
        /// characters after the header already in the builder.
        /// </summary>
        public string GeneratePacket(VoucherPackageAlgorithm voucherPackageAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            switch (voucherPackageAlgorithm)
            {
                case VoucherPackageAlgorithm.StraightForward:
                    return StraightForwardAlgorithm(voucherPackageAlgorithm, voucherRequest, sharedSeed);
                case VoucherPackageAlgorithm.Reverse:
                    return ReverseAlgorithm(voucherPackageAlgorithm, voucherRequest, sharedSeed);
                case VoucherPackageAlgorithm.StraightReverse:
                    return StraightReverseAlgorithm(voucherPackageAlgorithm, voucherRequest, sharedSeed);
                case VoucherPackageAlgorithm.ReverseStraight:
                    return ReverseStraightAlgorithm(voucherPackageAlgorithm, voucherRequest, sharedSeed);
                default:
                    throw new NotImplementedException();
            }

        }



        /// <summary>
        /// Every header writer appends the algorithm id, then the four lengths; only their order
        /// differs, and the matching UnScrambleAlgorithm helper must read the same order. Example:
        /// manufacturer "AB", ET serial "1234567", service tag "XYZ", and a 12-character seed
        /// append the id followed by "02070312".
        /// </summary>
        public string ManufacturerETSerialNumberServiceTagSecretAlgorithm(VoucherHeaderAlgorithm voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            // The id is appended as decimal text, but ReadHeaderData reads back a single
            // character, so header ids have to stay within 0–9.
            _builder.Append((Int32)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));

            return _builder.ToString();
        }

        /// <summary>
        /// Length order: manufacturer, service tag, seed, ET serial number.
        /// </summary>
        public string ManufacturerServiceTagSecretETSerialNumberAlgorithm(VoucherHeaderAlgorithm voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((Int32)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));

            return _builder.ToString();
        }

        /// <summary>
        /// Length order: ET serial number, manufacturer, seed, service tag.
        /// </summary>
        public string ETSerialNumberManufacturerSecretServiceTagAlgorithm(VoucherHeaderAlgorithm voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((Int32)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));

            return _builder.ToString();
        }

        /// <summary>
        /// Length order: ET serial number, service tag, manufacturer, seed.
        /// </summary>
        public string ETSerialNumberServiceTagManufacturerSecretAlgorithm(VoucherHeaderAlgorithm voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((Int32)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));

            return _builder.ToString();
        }

        /// <summary>
        /// Length order: seed, manufacturer, ET serial number, service tag.
        /// </summary>
        public string SecretManufacturerETSerialNumberServiceTagAlgorithm(VoucherHeaderAlgorithm voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((Int32)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));

            return _builder.ToString();
        }

        /// <summary>
        /// Length order: seed, ET serial number, manufacturer, service tag.
        /// </summary>
        public string SecretETSerialNumberManufacturerServiceTagAlgorithm(VoucherHeaderAlgorithm voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((Int32)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));

            return _builder.ToString();
        }

        /// <summary>
        /// Length order: service tag, manufacturer, ET serial number, seed.
        /// </summary>
        public string ServiceTagManufacturerETSerialNumberSecretAlgorithm(VoucherHeaderAlgorithm voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((Int32)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));

            return _builder.ToString();
        }

        /// <summary>
        /// Length order: service tag, ET serial number, seed, manufacturer.
        /// </summary>
        public string ServiceTagETSerialNumberSecretManufacturerAlgorithm(VoucherHeaderAlgorithm voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((Int32)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));

            return _builder.ToString();
        }

        /// <summary>
        /// Length order: manufacturer, seed, ET serial number, service tag.
        /// </summary>
        public string ManufacturerSecretETSerialNumberServiceTagAlgorithm(VoucherHeaderAlgorithm voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((Int32)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));

            return _builder.ToString();
        }

        /// <summary>
        /// Emits one character from each field per round, in the order manufacturer, ET serial,
        /// service tag, seed, skipping fields that have run out. Example: "AB", "1", "XYZ", "s"
        /// give round 0 "A1Xs", round 1 "BY", round 2 "Z", so "A1XsBYZ".
        /// </summary>
        public string StraightForwardAlgorithm(VoucherPackageAlgorithm voucherPackageAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((Int32)voucherPackageAlgorithm);
            // The longest of the four strings sets the number of rounds, so every character of
            // every field is written once.
            var stringMax = Max(voucherRequest.ETSerialNumber.Length, voucherRequest.ServiceTag.Length, voucherRequest.Manufacturer.Length, sharedSeed.Length);

            for (var i = 0; i < stringMax; i++)
            {
                if (i < voucherRequest.Manufacturer.Length)
                    _builder.Append(voucherRequest.Manufacturer[i]);

                if (i < voucherRequest.ETSerialNumber.Length)
                    _builder.Append(voucherRequest.ETSerialNumber[i]);

                if (i < voucherRequest.ServiceTag.Length)
                    _builder.Append(voucherRequest.ServiceTag[i]);

                if (i < sharedSeed.Length)
                    _builder.Append(sharedSeed[i]);
            }

            return _builder.ToString();
        }

        /// <summary>
        /// Walks the same interleave from the last index down to 0, so shorter fields only start
        /// contributing once i falls below their length. Example: "AB", "1", "XYZ", "s" give i=2
        /// "Z", i=1 "BY", i=0 "A1Xs", so "ZBYA1Xs".
        /// </summary>
        public string ReverseAlgorithm(VoucherPackageAlgorithm voucherPackageAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((Int32)voucherPackageAlgorithm);
            // Subtracting 1 turns the longest length into its last index. If all four strings are
            // empty, the value is -1 and the loop writes nothing.
            var stringMax = Max(voucherRequest.ETSerialNumber.Length, voucherRequest.ServiceTag.Length, voucherRequest.Manufacturer.Length, sharedSeed.Length) - 1;

            for (var i = stringMax; i >= 0; i--)
            {
                if (i < voucherRequest.Manufacturer.Length)
                    _builder.Append(voucherRequest.Manufacturer[i]);

                if (i < voucherRequest.ETSerialNumber.Length)
                    _builder.Append(voucherRequest.ETSerialNumber[i]);

                if (i < voucherRequest.ServiceTag.Length)
                    _builder.Append(voucherRequest.ServiceTag[i]);

                if (i < sharedSeed.Length)
                    _builder.Append(sharedSeed[i]);
            }

            return _builder.ToString();
        }

        /// <summary>
        /// Uses the forward interleave, but ET serial number and seed are taken from their ends at
        /// index Length-1-i. Example: ET "12" and seed "st" contribute '2' and 't' in round 0, then
        /// '1' and 's' in round 1.
        /// </summary>
        public string StraightReverseAlgorithm(VoucherPackageAlgorithm voucherPackageAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((Int32)voucherPackageAlgorithm);
            // As in StraightForwardAlgorithm, the longest field sets the round count. The i <
            // Length guards also keep the mirrored index Length-1-i at 0 or above.
            var stringMax = Max(voucherRequest.ETSerialNumber.Length, voucherRequest.ServiceTag.Length, voucherRequest.Manufacturer.Length, sharedSeed.Length);

            for (var i = 0; i < stringMax; i++)
            {
                if (i < voucherRequest.Manufacturer.Length)
                    _builder.Append(voucherRequest.Manufacturer[i]);

                if (i < voucherRequest.ETSerialNumber.Length)
                    _builder.Append(voucherRequest.ETSerialNumber[voucherRequest.ETSerialNumber.Length - 1 - i]);

                if (i < voucherRequest.ServiceTag.Length)
                    _builder.Append(voucherRequest.ServiceTag[i]);

                if (i < sharedSeed.Length)
                    _builder.Append(sharedSeed[sharedSeed.Length - 1 - i]);
            }

            return _builder.ToString();
        }

        /// <summary>
        /// Mirror image of StraightReverseAlgorithm. Manufacturer and service tag are read from
        /// their ends, while ET serial number and seed are read from the start. Example:
        /// manufacturer "AB" contributes 'B' in round 0 and 'A' in round 1.
        /// </summary>
        public string ReverseStraightAlgorithm(VoucherPackageAlgorithm voucherPackageAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((Int32)voucherPackageAlgorithm);
            var stringMax = Max(voucherRequest.ETSerialNumber.Length, voucherRequest.ServiceTag.Length, voucherRequest.Manufacturer.Length, sharedSeed.Length);

            for (var i = 0; i < stringMax; i++)
            {
                if (i < voucherRequest.Manufacturer.Length)
                    _builder.Append(voucherRequest.Manufacturer[voucherRequest.Manufacturer.Length - 1 - i]);

                if (i < voucherRequest.ETSerialNumber.Length)
                    _builder.Append(voucherRequest.ETSerialNumber[i]);

                if (i < voucherRequest.ServiceTag.Length)
                    _builder.Append(voucherRequest.ServiceTag[voucherRequest.ServiceTag.Length - 1 - i]);

                if (i < sharedSeed.Length)
                    _builder.Append(sharedSeed[i]);
            }

            return _builder.ToString();
        }

        /// <summary>
        /// The "00" format pads to two digits, so 7 becomes "07" and 12 stays "12". A length of 100
        /// or more gives three digits, which the fixed two-character header slots cannot hold, so
        /// every field must be shorter than 100 characters.
        /// </summary>
        private String ConvertIntToString(Int32 i)
        {
            return i.ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Largest of four values, used as the round count for the interleaving loops.
        /// </summary>
        private static Int32 Max(Int32 w, Int32 x, Int32 y, Int32 z)
        {
            return Math.Max(w, Math.Max(x, Math.Max(y, z)));
        }

        /// <summary>
        /// Parses a scrambled string and returns the request it was built from. ReadHeaderData must
        /// run first, because CreateVoucherPackageObject consumes the length counters it sets. A
        /// seed whose length or content differs from the embedded one causes a
        /// NotSupportedException.
        /// </summary>
        public VoucherRequest UnScrambledString(string scrambledPackageString, string sharedSeed)
        {
            _sharedSeed = sharedSeed;
            // The input replaces the scrambling buffer. All header and payload indexes below refer
            // to this string.
            _builder = new StringBuilder(scrambledPackageString);

            ReadHeaderData();

            return CreateVoucherPackageObject();
        }

        private void ReadHeaderData()
        {
            // Only the single character at index 0 is parsed. A non-digit there makes
            // Convert.ToInt32 throw FormatException before any lengths are read.
            _voucherHeaderAlgorithm = (VoucherHeaderAlgorithm)Convert.ToInt32(_builder[0].ToString());

            switch (_voucherHeaderAlgorithm)
            {
                case VoucherHeaderAlgorithm.ManufacturerETSerialNumberServiceTagSecret:
                    ManufacturerETSerialNumberServiceTagSecretUnScrambleAlgorithm(); break;
                case VoucherHeaderAlgorithm.ManufacturerServiceTagSecretETSerialNumber:
                    ManufacturerServiceTagSecretETSerialNumberUnScrambleAlgorithm(); break;
                case VoucherHeaderAlgorithm.ETSerialNumberManufacturerSecretServiceTag:
                    ETSerialNumberManufacturerSecretServiceTagUnScrambleAlgorithm(); break;
                case VoucherHeaderAlgorithm.ETSerialNumberServiceTagManufacturerSecret:
                    ETSerialNumberServiceTagManufacturerSecretUnScrambleAlgorithm(); break;
                case VoucherHeaderAlgorithm.SecretManufacturerETSerialNumberServiceTag:
                    SecretManufacturerETSerialNumberServiceTagUnScrambleAlgorithm(); break;
                case VoucherHeaderAlgorithm.SecretETSerialNumberManufacturerServiceTag:
                    SecretETSerialNumberManufacturerServiceTagUnScrambleAlgorithm(); break;
                case VoucherHeaderAlgorithm.ServiceTagManufacturerETSerialNumberSecret:
                    ServiceTagManufacturerETSerialNumberSecretUnScrambleAlgorithm(); break;
                case VoucherHeaderAlgorithm.ServiceTagETSerialNumberSecretManufacturer:
                    ServiceTagETSerialNumberSecretManufacturerUnScrambleAlgorithm(); break;
                case VoucherHeaderAlgorithm.ManufacturerSecretETSerialNumberServiceTag:
                    ManufacturerSecretETSerialNumberServiceTagUnScrambleAlgorithm(); break;
                default:
                    throw new NotImplementedException();
            }

            // This check can only run after the switch, because each helper reads the seed length
            // from a different slot. A mismatch stops unscrambling before any payload is read.
            if (_sharedSeedStringLength != _sharedSeed.Length)
                throw new NotSupportedException("Shared seed string length does not match.");
        }

        /// <summary>
        /// Each helper reads four two-character slots at indexes 1, 3, 5 and 7, in exactly the
        /// order its header writer appended the lengths. Convert.ToInt32 turns "07" into 7.
        /// </summary>
        private void ManufacturerSecretETSerialNumberServiceTagUnScrambleAlgorithm()
        {
            _manufacturerStringLength = Convert.ToInt32(_builder.ToString(1, 2));
            _sharedSeedStringLength = Convert.ToInt32(_builder.ToString(3, 2));
            _ETSerialNumberStringLength = Convert.ToInt32(_builder.ToString(5, 2));
            _serviceTagStringLength = Convert.ToInt32(_builder.ToString(7, 2));
        }

        /// <summary>
        /// Mirror of ServiceTagETSerialNumberSecretManufacturerAlgorithm: service tag, ET serial,
        /// seed, manufacturer.
        /// </summary>
        private void ServiceTagETSerialNumberSecretManufacturerUnScrambleAlgorithm()
        {
            _serviceTagStringLength = Convert.ToInt32(_builder.ToString(1, 2));
            _ETSerialNumberStringLength = Convert.ToInt32(_builder.ToString(3, 2));
            _sharedSeedStringLength = Convert.ToInt32(_builder.ToString(5, 2));
            _manufacturerStringLength = Convert.ToInt32(_builder.ToString(7, 2));
        }

        /// <summary>
        /// Mirror of ServiceTagManufacturerETSerialNumberSecretAlgorithm: service tag,
        /// manufacturer, ET serial, seed.
        /// </summary>
        private void ServiceTagManufacturerETSerialNumberSecretUnScrambleAlgorithm()
        {
            _serviceTagStringLength = Convert.ToInt32(_builder.ToString(1, 2));
            _manufacturerStringLength = Convert.ToInt32(_builder.ToString(3, 2));
            _ETSerialNumberStringLength = Convert.ToInt32(_builder.ToString(5, 2));
            _sharedSeedStringLength = Convert.ToInt32(_builder.ToString(7, 2));
        }

        /// <summary>
        /// Mirror of SecretETSerialNumberManufacturerServiceTagAlgorithm: seed, ET serial,
        /// manufacturer, service tag.
        /// </summary>
        private void SecretETSerialNumberManufacturerServiceTagUnScrambleAlgorithm()
        {
            _sharedSeedStringLength = Convert.ToInt32(_builder.ToString(1, 2));
            _ETSerialNumberStringLength = Convert.ToInt32(_builder.ToString(3, 2));
            _manufacturerStringLength = Convert.ToInt32(_builder.ToString(5, 2));
            _serviceTagStringLength = Convert.ToInt32(_builder.ToString(7, 2));
        }

        /// <summary>
        /// Mirror of SecretManufacturerETSerialNumberServiceTagAlgorithm: seed, manufacturer, ET
        /// serial, service tag.
        /// </summary>
        private void SecretManufacturerETSerialNumberServiceTagUnScrambleAlgorithm()
        {
            _sharedSeedStringLength = Convert.ToInt32(_builder.ToString(1, 2));
            _manufacturerStringLength = Convert.ToInt32(_builder.ToString(3, 2));
            _ETSerialNumberStringLength = Convert.ToInt32(_builder.ToString(5, 2));
            _serviceTagStringLength = Convert.ToInt32(_builder.ToString(7, 2));
        }

        /// <summary>
        /// Mirror of ETSerialNumberServiceTagManufacturerSecretAlgorithm: ET serial, service tag,
        /// manufacturer, seed.
        /// </summary>
        private void ETSerialNumberServiceTagManufacturerSecretUnScrambleAlgorithm()
        {
            _ETSerialNumberStringLength = Convert.ToInt32(_builder.ToString(1, 2));
            _serviceTagStringLength = Convert.ToInt32(_builder.ToString(3, 2));
            _manufacturerStringLength = Convert.ToInt32(_builder.ToString(5, 2));
            _sharedSeedStringLength = Convert.ToInt32(_builder.ToString(7, 2));
        }

        /// <summary>
        /// Mirror of ETSerialNumberManufacturerSecretServiceTagAlgorithm: ET serial, manufacturer,
        /// seed, service tag.
        /// </summary>
        private void ETSerialNumberManufacturerSecretServiceTagUnScrambleAlgorithm()
        {
            _ETSerialNumberStringLength = Convert.ToInt32(_builder.ToString(1, 2));
            _manufacturerStringLength = Convert.ToInt32(_builder.ToString(3, 2));
            _sharedSeedStringLength = Convert.ToInt32(_builder.ToString(5, 2));
            _serviceTagStringLength = Convert.ToInt32(_builder.ToString(7, 2));
        }

        /// <summary>
        /// Mirror of ManufacturerServiceTagSecretETSerialNumberAlgorithm: manufacturer, service
        /// tag, seed, ET serial.
        /// </summary>
        private void ManufacturerServiceTagSecretETSerialNumberUnScrambleAlgorithm()
        {
            _manufacturerStringLength = Convert.ToInt32(_builder.ToString(1, 2));
            _serviceTagStringLength = Convert.ToInt32(_builder.ToString(3, 2));
            _sharedSeedStringLength = Convert.ToInt32(_builder.ToString(5, 2));
            _ETSerialNumberStringLength = Convert.ToInt32(_builder.ToString(7, 2));
        }

        /// <summary>
        /// Mirror of ManufacturerETSerialNumberServiceTagSecretAlgorithm: manufacturer, ET serial,
        /// service tag, seed.
        /// </summary>
        private void ManufacturerETSerialNumberServiceTagSecretUnScrambleAlgorithm()
        {
            _manufacturerStringLength = Convert.ToInt32(_builder.ToString(1, 2));
            _ETSerialNumberStringLength = Convert.ToInt32(_builder.ToString(3, 2));
            _serviceTagStringLength = Convert.ToInt32(_builder.ToString(5, 2));
            _sharedSeedStringLength = Convert.ToInt32(_builder.ToString(7, 2));
        }

        /// <summary>
        /// Public, but it depends on ReadHeaderData having filled the length counters from the same
        /// builder. The package id is the single digit at index 9, right after the four two-digit
        /// lengths.
        /// </summary>
        public VoucherRequest CreateVoucherPackageObject()
        {
            _voucherPackageAlgorithm = (VoucherPackageAlgorithm)Convert.ToInt32(_builder[9].ToString());

            switch (_voucherPackageAlgorithm)
            {
                // Each reader undoes the package algorithm with the same id. Any other id falls
                // through to the NotSupportedException below.
                case VoucherPackageAlgorithm.StraightForward: return StraightForwardUnScrambleAlgorithm();
                case VoucherPackageAlgorithm.Reverse: return ReverseUnScrambleAlgorithm();
                case VoucherPackageAlgorithm.StraightReverse: return StraightReverseUnScrambleAlgorithm();
                case VoucherPackageAlgorithm.ReverseStraight: return ReverseStraightUnScrambleAlgorithm();
            }
            throw new NotSupportedException(_voucherPackageAlgorithm + "is not expected");
        }

        /// <summary>
        /// Undoes StraightForwardAlgorithm by taking one character per field per round, in the
        /// writer's order, and skipping fields whose counter has reached zero. Example: with
        /// lengths 2,1,3,1, "A1XsBYZ" rebuilds manufacturer "AB", ET "1", service tag "XYZ" and
        /// seed "s".
        /// </summary>
        private VoucherRequest StraightForwardUnScrambleAlgorithm()
        {
            var manufacturer = new StringBuilder();
            var ETSerialNumber = new StringBuilder();
            var serviceTag = new StringBuilder();
            var sharedSeed = new StringBuilder();
            // Reading starts after the ten header characters.
            var packetStringIndex = _packetStartingIndex;

            while (packetStringIndex < _builder.Length)
            {
                if (_manufacturerStringLength > 0)
                {
                    manufacturer.Append(_builder[packetStringIndex++].ToString());
                    _manufacturerStringLength--;
                }

                if (_ETSerialNumberStringLength > 0)
                {
                    ETSerialNumber.Append(_builder[packetStringIndex++].ToString());
                    _ETSerialNumberStringLength--;
                }

                if (_serviceTagStringLength > 0)
                {
                    serviceTag.Append(_builder[packetStringIndex++].ToString());
                    _serviceTagStringLength--;
                }

                if (_sharedSeedStringLength > 0)
                {
                    sharedSeed.Append(_builder[packetStringIndex++].ToString());
                    _sharedSeedStringLength--;
                }
            }

            // Only the recovered seed is compared with the expected one. The other three fields
            // are returned as read.
            if (checkSharedSeedString(sharedSeed.ToString()))
                return new VoucherRequest(ETSerialNumber.ToString(), serviceTag.ToString(), manufacturer.ToString());

            throw new NotSupportedException("Invalid Voucher Package String Exception.");
        }

        /// <summary>
        /// Undoes ReverseAlgorithm by reversing the payload and then reading the fields in the
        /// opposite order: seed, service tag, ET serial, manufacturer. Example: "ZBYA1Xs" becomes
        /// "sX1AYBZ", giving seed "s", service tag "XYZ", ET "1" and manufacturer "AB".
        /// </summary>
        private VoucherRequest ReverseUnScrambleAlgorithm()
        {
            var manufacturer = new StringBuilder();
            var ETSerialNumber = new StringBuilder();
            var serviceTag = new StringBuilder();
            var sharedSeed = new StringBuilder();
            // This strips the header before reversing, so the reversed text starts with the last
            // character the writer emitted.
            var packetString = _builder.ToString(_packetStartingIndex, _builder.Length - _packetStartingIndex);
            // _builder now holds only the payload, and after the next line only the reversed
            // payload, so the header can no longer be read from it.
            _builder = new StringBuilder(packetString);

            char[] charArray = _builder.ToString().ToCharArray();
            Array.Reverse(charArray);

            _builder = new StringBuilder(new string(charArray));
            // Indexes now count from 0, because the header is no longer in the builder.
            var packetStringIndex = 0;

            while (packetStringIndex < _builder.Length)
            {
                if (_sharedSeedStringLength > 0)
                {
                    sharedSeed.Append(_builder[packetStringIndex++].ToString());
                    _sharedSeedStringLength--;
                }

                if (_serviceTagStringLength > 0)
                {
                    serviceTag.Append(_builder[packetStringIndex++].ToString());
                    _serviceTagStringLength--;
                }

                if (_ETSerialNumberStringLength > 0)
                {
                    ETSerialNumber.Append(_builder[packetStringIndex++].ToString());
                    _ETSerialNumberStringLength--;
                }

                if (_manufacturerStringLength > 0)
                {
                    manufacturer.Append(_builder[packetStringIndex++].ToString());
                    _manufacturerStringLength--;
                }
            }

            if (checkSharedSeedString(sharedSeed.ToString()))
                return new VoucherRequest(ETSerialNumber.ToString(), serviceTag.ToString(), manufacturer.ToString());

            throw new NotSupportedException("Invalid Voucher Package String Exception.");
        }

        /// <summary>
        /// Undoes StraightReverseAlgorithm. ET serial and seed were written from their ends, so
        /// Insert(0, ...) puts each new character in front. Example: reading '2' then '1' rebuilds
        /// "12".
        /// </summary>
        private VoucherRequest StraightReverseUnScrambleAlgorithm()
        {
            var manufacturer = new StringBuilder();
            var ETSerialNumber = new StringBuilder();
            var serviceTag = new StringBuilder();
            var sharedSeed = new StringBuilder();
            var packetStringIndex = _packetStartingIndex;

            while (packetStringIndex < _builder.Length)
            {
                if (_manufacturerStringLength > 0)
                {
                    manufacturer.Append(_builder[packetStringIndex++].ToString());
                    _manufacturerStringLength--;
                }

                if (_ETSerialNumberStringLength > 0)
                {
                    // Prepending reverses the end-first order in which StraightReverseAlgorithm
                    // wrote this field.
                    ETSerialNumber.Insert(0, _builder[packetStringIndex++].ToString());
                    _ETSerialNumberStringLength--;
                }

                if (_serviceTagStringLength > 0)
                {
                    serviceTag.Append(_builder[packetStringIndex++].ToString());
                    _serviceTagStringLength--;
                }

                if (_sharedSeedStringLength > 0)
                {
                    sharedSeed.Insert(0, _builder[packetStringIndex++].ToString());
                    _sharedSeedStringLength--;
                }

            }

            if (checkSharedSeedString(sharedSeed.ToString()))
                return new VoucherRequest(ETSerialNumber.ToString(), serviceTag.ToString(), manufacturer.ToString());

            throw new NotSupportedException("Invalid Voucher Package String Exception.");
        }

        /// <summary>
        /// Undoes ReverseStraightAlgorithm. Manufacturer and service tag were written end-first, so
        /// they are rebuilt by prepending, while ET serial and seed are appended.
        /// </summary>
        private VoucherRequest ReverseStraightUnScrambleAlgorithm()
        {
            var manufacturer = new StringBuilder();
            var ETSerialNumber = new StringBuilder();
            var serviceTag = new StringBuilder();
            var sharedSeed = new StringBuilder();
            var packetStringIndex = _packetStartingIndex;

            while (packetStringIndex < _builder.Length)
            {
                if (_manufacturerStringLength > 0)
                {
                    // Prepending puts the manufacturer back in order: reading 'B' then 'A' yields
                    // "AB".
                    manufacturer.Insert(0, _builder[packetStringIndex++].ToString());
                    _manufacturerStringLength--;
                }
                if (_ETSerialNumberStringLength > 0)
                {
                    ETSerialNumber.Append(_builder[packetStringIndex++].ToString());
                    _ETSerialNumberStringLength--;
                }
                if (_serviceTagStringLength > 0)
                {
                    serviceTag.Insert(0, _builder[packetStringIndex++].ToString());
                    _serviceTagStringLength--;
                }
                if (_sharedSeedStringLength > 0)
                {
                    sharedSeed.Append(_builder[packetStringIndex++].ToString());
                    _sharedSeedStringLength--;
                }
            }

            if (checkSharedSeedString(sharedSeed.ToString()))
                return new VoucherRequest(ETSerialNumber.ToString(), serviceTag.ToString(), manufacturer.ToString());

            throw new NotSupportedException("Invalid Voucher Package String Exception.");
        }

        /// <summary>
        /// String.Equals here is an ordinal, case-sensitive comparison with the seed passed to
        /// UnScrambledString.
        /// </summary>
        private bool checkSharedSeedString(string sharedSeedString)
        {
            return _sharedSeed.Equals(sharedSeedString);
        }
    }
}
