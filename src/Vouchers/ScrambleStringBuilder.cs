/*
 * Builds a voucher string from a VoucherRequest and a shared seed in two parts, a header and a
 * packet, both written into one StringBuilder. The header is the header algorithm's number
 * followed by the six field lengths as two-digit numbers, in that algorithm's order. The packet is
 * the package algorithm's number followed by the characters of the six fields, interleaved
 * position by position, with some fields read forwards and some backwards. GetScrambledString
 * clears the builder, then GenerateHeader and GeneratePacket each dispatch by enum value to one
 * method, and all of them append to the same builder. The one-argument overload picks both
 * algorithms at random.
 */
using System;
using System.Globalization;
using System.Text;

namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    public class ScrambleStringBuilder : IScrambleStringBuilder
    {
        /// <summary>
        /// Shared by every method of the instance and cleared only at the start of the
        /// four-argument GetScrambledString. Calls on one instance must not overlap, and calling a
        /// header or packet method directly appends to whatever text is already there.
        /// </summary>
        private StringBuilder _builder;

        public ScrambleStringBuilder()
        {
            _builder = new StringBuilder();
        }

        public string GetScrambledString(VoucherRequest voucherRequest, string sharedSeed)
        {
            var random = new Random();
            // Random.Next excludes its upper bound, so this yields 1 up to one less than the count
            // of names in VoucherHeaderAlgorithm, cast to VoucherHeaderAlgorithmV2. Any value that
            // is not a V2 member makes GenerateHeader throw NotImplementedException.
            var header = (VoucherHeaderAlgorithmV2)random.Next(1, Enum.GetNames(typeof(VoucherHeaderAlgorithm)).Length);
            // The same range rule applies here: 1 up to one less than the number of
            // VoucherPackageAlgorithm names. A value that no case in GeneratePacket matches throws
            // there.
            var package = (VoucherPackageAlgorithm)random.Next(1, Enum.GetNames(typeof(VoucherPackageAlgorithm)).Length);

            return GetScrambledString(voucherRequest, sharedSeed, header, package);
        }

        public string GetScrambledString(VoucherRequest voucherRequest, string sharedSeed,
            VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherPackageAlgorithm voucherPackageAlgorithm)
        {
            // Clearing first keeps text from an earlier call out of this result. The header must
            // be appended before the packet because both write to the end of the same builder, and
            // their return values are ignored because the builder already holds the full text.
            _builder.Clear();
            GenerateHeader(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
            GeneratePacket(voucherPackageAlgorithm, voucherRequest, sharedSeed);

            // The result is the header directly followed by the packet, with no separator between
            // them.
            return _builder.ToString();
        }

        /// <summary>
        /// Dispatches on the header value to the method whose name spells the same field order. Any
        /// value outside the nine members, including zero, throws NotImplementedException before
        /// anything is appended.
        /// </summary>
        public string GenerateHeader(VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            switch (voucherHeaderAlgorithm)
            {
                case VoucherHeaderAlgorithmV2.ManufacturerServiceTag_ETSerialNumber_PlatformSubPlatform_Secret:
                    return ManufacturerServiceTag_ETSerialNumber_PlatformSubPlatform_SecretAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithmV2.ManufacturerServiceTag_PlatformSubPlatform_Secret_ETSerialNumber:
                    return ManufacturerServiceTag_PlatformSubPlatform_Secret_ETSerialNumberAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithmV2.ETSerialNumber_ManufacturerServiceTag_Secret_PlatformSubPlatform:
                    return ETSerialNumber_ManufacturerServiceTag_Secret_PlatformSubPlatformAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithmV2.ETSerialNumber_PlatformSubPlatform_ManufacturerServiceTag_Secret:
                    return ETSerialNumber_PlatformSubPlatform_ManufacturerServiceTag_SecretAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithmV2.Secret_ManufacturerServiceTag_ETSerialNumber_PlatformSubPlatform:
                    return Secret_ManufacturerServiceTag_ETSerialNumber_PlatformSubPlatformAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithmV2.Secret_ETSerialNumber_ManufacturerServiceTag_PlatformSubPlatform:
                    return Secret_ETSerialNumber_ManufacturerServiceTag_PlatformSubPlatformAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithmV2.PlatformSubPlatform_ManufacturerServiceTag_ETSerialNumber_Secret:
                    return PlatformSubPlatform_ManufacturerServiceTag_ETSerialNumber_SecretAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithmV2.PlatformSubPlatform_ETSerialNumber_Secret_ManufacturerServiceTag:
                    return PlatformSubPlatform_ETSerialNumber_Secret_ManufacturerServiceTagAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                case VoucherHeaderAlgorithmV2.ManufacturerServiceTag_Secret_ETSerialNumber_PlatformSubPlatform:
                    return ManufacturerServiceTag_Secret_ETSerialNumber_PlatformSubPlatformAlgorithm(voucherHeaderAlgorithm, voucherRequest, sharedSeed);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Dispatches to one of the four packet methods. An unmatched value throws
        /// NotImplementedException, and by then the header text is already in the builder.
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
        /// Writes the algorithm number, then each length as two digits in the order Manufacturer,
        /// ServiceTag, ETSerialNumber, Platform, SubPlatform, seed. Example: value 1 with lengths
        /// 2, 1, 3, 0, 0 and 1 appends "1020103000001". A null field or seed throws at its Length.
        /// The returned string is the whole builder, not only this header, and every header method
        /// behaves this way.
        /// </summary>
        public string ManufacturerServiceTag_ETSerialNumber_PlatformSubPlatform_SecretAlgorithm(VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed) 
        {
            _builder.Append((int)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Platform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.SubPlatform.Length));
            // Lengths of 100 or more take three digits, because the "00" format pads but never
            // truncates, so the header then grows past its usual thirteen characters.
            _builder.Append(ConvertIntToString(sharedSeed.Length));

            return _builder.ToString();
        }

        /// <summary>
        /// Like the first header method, but with ETSerialNumber's length moved to the end. The
        /// example lengths give "2020100000103".
        /// </summary>
        public string ManufacturerServiceTag_PlatformSubPlatform_Secret_ETSerialNumberAlgorithm(VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((int)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Platform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.SubPlatform.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));

            return _builder.ToString();
        }

        public string ETSerialNumber_ManufacturerServiceTag_Secret_PlatformSubPlatformAlgorithm(VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed) 
        {
            _builder.Append((int)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Platform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.SubPlatform.Length));

            return _builder.ToString();
        }

        public string ETSerialNumber_PlatformSubPlatform_ManufacturerServiceTag_SecretAlgorithm(VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((int)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Platform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.SubPlatform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));

            return _builder.ToString();
        }

        /// <summary>
        /// The seed length comes first here; the example lengths give "5010201030000".
        /// </summary>
        public string Secret_ManufacturerServiceTag_ETSerialNumber_PlatformSubPlatformAlgorithm(VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed) 
        {
            _builder.Append((int)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Platform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.SubPlatform.Length));

            return _builder.ToString();
        }

        public string Secret_ETSerialNumber_ManufacturerServiceTag_PlatformSubPlatformAlgorithm(VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed) 
        {
            _builder.Append((int)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Platform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.SubPlatform.Length));

            return _builder.ToString();
        }

        public string PlatformSubPlatform_ManufacturerServiceTag_ETSerialNumber_SecretAlgorithm(VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((int)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.Platform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.SubPlatform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));

            return _builder.ToString();
        }

        /// <summary>
        /// With the example lengths (Platform 0, SubPlatform 0, ETSerialNumber 3, seed 1,
        /// Manufacturer 2, ServiceTag 1) this appends "8000003010201".
        /// </summary>
        public string PlatformSubPlatform_ETSerialNumber_Secret_ManufacturerServiceTagAlgorithm(VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((int)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.Platform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.SubPlatform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));

            return _builder.ToString();
        }

        public string ManufacturerServiceTag_Secret_ETSerialNumber_PlatformSubPlatformAlgorithm(VoucherHeaderAlgorithmV2 voucherHeaderAlgorithm, VoucherRequest voucherRequest, string sharedSeed)
        {
            _builder.Append((int)voucherHeaderAlgorithm);
            _builder.Append(ConvertIntToString(voucherRequest.Manufacturer.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ServiceTag.Length));
            _builder.Append(ConvertIntToString(sharedSeed.Length));
            _builder.Append(ConvertIntToString(voucherRequest.ETSerialNumber.Length));
            _builder.Append(ConvertIntToString(voucherRequest.Platform.Length));
            _builder.Append(ConvertIntToString(voucherRequest.SubPlatform.Length));

            return _builder.ToString();
        }

        /// <summary>
        /// Appends the algorithm number as a plain integer. It then walks positions 0 to the
        /// longest length minus one and, at each position, appends that character of Manufacturer,
        /// ETSerialNumber, ServiceTag, Platform, SubPlatform and seed in that fixed order, skipping
        /// fields already used up. Example: Manufacturer "AB", ETSerialNumber "xyz", ServiceTag
        /// "S", empty Platform and SubPlatform, and seed "k" give "AxSkByz".
        /// </summary>
        public string StraightForwardAlgorithm(VoucherPackageAlgorithm voucherPackageAlgorithm,  VoucherRequest voucherRequest,  string sharedSeed)
        {      
            _builder.Append((int)voucherPackageAlgorithm);

            // Only the maximum matters, so the argument order here is irrelevant; the append order
            // is set by the loop body. When every field and the seed are empty, the loop never
            // runs and the packet is just the algorithm number.
            var ml = Max(voucherRequest.ETSerialNumber.Length, voucherRequest.ServiceTag.Length, voucherRequest.Manufacturer.Length,
                voucherRequest.Platform.Length, voucherRequest.SubPlatform.Length, sharedSeed.Length);

            for (var i = 0; i < ml; i++)
            {
                // The per-field bound checks let fields of different lengths share one loop. Each
                // field contributes exactly its own length in characters.
                if (i < voucherRequest.Manufacturer.Length)
                {
                    _builder.Append(voucherRequest.Manufacturer[i]);
                }

                if (i < voucherRequest.ETSerialNumber.Length)
                {
                    _builder.Append(voucherRequest.ETSerialNumber[i]);
                }

                if (i < voucherRequest.ServiceTag.Length)
                {
                    _builder.Append(voucherRequest.ServiceTag[i]);
                }

                if (i < voucherRequest.Platform.Length)
                {
                    _builder.Append(voucherRequest.Platform[i]);
                }

                if (i < voucherRequest.SubPlatform.Length)
                {
                    _builder.Append(voucherRequest.SubPlatform[i]);
                }

                // The seed's characters go into the packet itself, not only its length into the
                // header.
                if (i < sharedSeed.Length)
                {
                    _builder.Append(sharedSeed[i]);
                }
            }

            return _builder.ToString();
        }

        /// <summary>
        /// Uses the same interleave as StraightForward, but positions run from the longest length
        /// minus one down to 0, so shorter fields contribute only once the position falls inside
        /// them. The example gives "zByAxSk", which is not the reverse of the StraightForward
        /// output.
        /// </summary>
        public string ReverseAlgorithm(VoucherPackageAlgorithm voucherPackageAlgorithm,  VoucherRequest voucherRequest,  string sharedSeed)
        {
            _builder.Append((int)voucherPackageAlgorithm);

            var ml = Max(voucherRequest.ETSerialNumber.Length, voucherRequest.ServiceTag.Length, voucherRequest.Manufacturer.Length,
                voucherRequest.Platform.Length, voucherRequest.SubPlatform.Length, sharedSeed.Length) - 1;

            for (var i = ml; i >= 0; i--)
            {
                if (i < voucherRequest.Manufacturer.Length)
                {
                    _builder.Append(voucherRequest.Manufacturer[i]);
                }
                if (i < voucherRequest.ETSerialNumber.Length)
                {
                    _builder.Append(voucherRequest.ETSerialNumber[i]);
                }

                if (i < voucherRequest.ServiceTag.Length)
                {
                    _builder.Append(voucherRequest.ServiceTag[i]);
                }

                if (i < voucherRequest.Platform.Length)
                {
                    _builder.Append(voucherRequest.Platform[i]);
                }

                if (i < voucherRequest.SubPlatform.Length)
                {
                    _builder.Append(voucherRequest.SubPlatform[i]);
                }

                if (i < sharedSeed.Length)
                {
                    _builder.Append(sharedSeed[i]);
                }
            }

            return _builder.ToString();
        }

        /// <summary>
        /// Interleaves like StraightForward, but ETSerialNumber, Platform and the seed are read
        /// from their last character backwards, while Manufacturer, ServiceTag and SubPlatform are
        /// read forwards. Example: i=0 appends A, z, S, k; i=1 appends B, y; i=2 appends x, giving
        /// "AzSkByx".
        /// </summary>
        public string StraightReverseAlgorithm(VoucherPackageAlgorithm voucherPackageAlgorithm,  VoucherRequest voucherRequest,  string sharedSeed)
        {
            _builder.Append((int)voucherPackageAlgorithm);

            var ml = Max(voucherRequest.ETSerialNumber.Length, voucherRequest.ServiceTag.Length, voucherRequest.Manufacturer.Length,
                voucherRequest.Platform.Length, voucherRequest.SubPlatform.Length, sharedSeed.Length);

            for (var i = 0; i < ml; i++)
            {
                if (i < voucherRequest.Manufacturer.Length)
                {
                    _builder.Append(voucherRequest.Manufacturer[i]);
                }

                if (i < voucherRequest.ETSerialNumber.Length)
                {
                    // The i < Length check above keeps Length - 1 - i at zero or more, so the
                    // mirrored index stays in range.
                    _builder.Append((voucherRequest.ETSerialNumber[(voucherRequest.ETSerialNumber.Length - 1) - i]));
                }

                if (i < voucherRequest.ServiceTag.Length)
                {
                    _builder.Append(voucherRequest.ServiceTag[i]);
                }

                if (i < voucherRequest.Platform.Length)
                {
                    _builder.Append(voucherRequest.Platform[(voucherRequest.Platform.Length - 1) - i]);
                }

                if (i < voucherRequest.SubPlatform.Length)
                {
                    _builder.Append(voucherRequest.SubPlatform[i]);
                }

                if (i < sharedSeed.Length)
                {
                    _builder.Append((sharedSeed[(sharedSeed.Length - 1) - i]));
                }
            }

            return _builder.ToString();
        }

        /// <summary>
        /// The mirror of StraightReverse: Manufacturer, ServiceTag and SubPlatform are read
        /// backwards, while ETSerialNumber, Platform and the seed are read forwards. Example: i=0
        /// appends B, x, S, k; i=1 appends A, y; i=2 appends z, giving "BxSkAyz".
        /// </summary>
        public string ReverseStraightAlgorithm(VoucherPackageAlgorithm voucherPackageAlgorithm,  VoucherRequest voucherRequest,  string sharedSeed)
        {
            _builder.Append((int)voucherPackageAlgorithm);

            var ml = Max(voucherRequest.ETSerialNumber.Length, voucherRequest.ServiceTag.Length, voucherRequest.Manufacturer.Length,
                voucherRequest.Platform.Length, voucherRequest.SubPlatform.Length, sharedSeed.Length);

            for (var i = 0; i < ml; i++)
            {
                if (i < voucherRequest.Manufacturer.Length)
                {
                    _builder.Append((voucherRequest.Manufacturer[(voucherRequest.Manufacturer.Length - 1) - i]));

                }

                if (i < voucherRequest.ETSerialNumber.Length)
                {
                    _builder.Append(voucherRequest.ETSerialNumber[i]);
                }

                if (i < voucherRequest.ServiceTag.Length)
                {
                    _builder.Append((voucherRequest.ServiceTag[(voucherRequest.ServiceTag.Length - 1) - i]));
                }

                if (i < voucherRequest.Platform.Length)
                {
                    _builder.Append(voucherRequest.Platform[i]);
                }

                if (i < voucherRequest.SubPlatform.Length)
                {
                    _builder.Append((voucherRequest.SubPlatform[(voucherRequest.SubPlatform.Length - 1) - i]));
                }

                if (i < sharedSeed.Length)
                {
                    _builder.Append(sharedSeed[i]);
                }
            }

            // As with the other packet methods, this returns the whole builder, which includes the
            // header when called through GetScrambledString.
            return _builder.ToString();
        }

        /// <summary>
        /// Formats with invariant culture and zero-pads to at least two digits: 7 becomes "07", 42
        /// stays "42" and 123 stays "123".
        /// </summary>
        private string ConvertIntToString(int i)
        {
            return i.ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the largest of six lengths, used as the loop bound so every character of the
        /// longest field is visited.
        /// </summary>
        private static int Max(int u, int v, int w, int x, int y, int z)
        {
            return Math.Max(u, Math.Max(v, Math.Max(w, Math.Max(x, Math.Max(y, z)))));
        }
    }
}
