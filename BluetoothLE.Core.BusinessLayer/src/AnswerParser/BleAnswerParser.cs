using System;
using System.Collections.Generic;
using System.Text;
using BluetoothLE.Core.BusinessLayer.Communication;
using BluetoothLE.Core.BusinessLayer.DataStructures;
using BluetoothLE.Core.BusinessLayer.DataStructures.ActiveProgramInfo;
using Foundation.Core.BusinessLayer.AnswerParser;
using Foundation.Core.BusinessLayer.DataStructures;

namespace BluetoothLE.Core.BusinessLayer.AnswerParser
{
    /// <summary>
    /// Parses characteristic values. UUIDs are compared without regard to case; bad data throws
    /// AnswerParserException. The byte layouts (the simulated instruments use the same):
    /// <list type="bullet">
    /// <item>Battery level 2A19: 1 byte, the charge in percent (0 to 100); gives an int.</item>
    /// <item>Firmware revision 2A26: UTF-8 text such as "6.1.0"; gives a string.</item>
    /// <item>Ear 8B8246C8: 1 byte, 0 = left, anything else = right; gives an int.</item>
    /// <item>HI id 8B82F55D and partner HI id 8B820369: UTF-8 text, trailing zero bytes dropped;
    /// an empty value gives "" (no partner).</item>
    /// <item>Config file C8F76C20, 75 bytes; gives a ConfigFile. Byte 0 holds flags: bit 0 = AAD
    /// available (Aad), bit 1 = own voice detection training. Bytes 1 to 16 hold the
    /// ProgramNameLabel of program numbers 0 to 15 (0 = no program, 1 = simple program,
    /// 2 = advanced program, other values = other program kinds). Bytes 17 to 74 are reserved.</item>
    /// <item>Fb4H data C8F73C59, 93 bytes; gives a List of 15 Fb4HPackage. Bytes 0 to 89 are 15
    /// one-minute packages of 6 bytes, oldest first; bytes 90 to 92 are the operation timer in
    /// minutes, least significant byte first. A minute has 15 four-second windows. Package bytes:
    /// 0 = LevelMean in dB, 1 = LevelMax in dB, 2 = windows with wind noise (high nibble,
    /// Wind = n / 15) and windows with own voice (low nibble, OwnVoiceRaw), 3 to 5 = windows per
    /// listening situation as nibbles, high nibble first: Class1Raw (speech in quiet) to
    /// Class6Raw (quiet). Package i (0 to 14) has OperationTimeCounter = timer - (14 - i).</item>
    /// <item>Active program info (ActiveProgramInfoManager.CharacteristicUuid in service
    /// ActiveProgramInfoManager.ServiceUuid): byte 0 = number of the running program
    /// (UserControl.CurrentProgram); further bytes are ignored; gives an ActiveProgramInfo.</item>
    /// </list>
    /// The two files travel in frames: each notification is [frame index, payload], and the
    /// payloads are consecutive 19-byte slices of the file, the last one shorter (config file
    /// 19 + 19 + 19 + 18, Fb4H 4 x 19 + 17), so the Fb4H operation timer ends the last frame.
    /// </summary>
    public class BleAnswerParser : IBleAnswerParser
    {
        private const string BatteryLevel = "00002A19-0000-1000-8000-00805F9B34FB";
        private const string FirmwareRevision = "00002A26-0000-1000-8000-00805F9B34FB";
        private const string Ear = "8B8246C8-0F0C-40BB-B422-3770FA72A864";
        private const string HiId = "8B82F55D-0F0C-40BB-B422-3770FA72A864";
        private const string PartnerHiId = "8B820369-0F0C-40BB-B422-3770FA72A864";
        private const string ConfigFileUuid = "C8F76C20-21B2-45B8-87F8-BD49A13EFF49";
        private const string Fb4HUuid = "C8F73C59-21B2-45B8-87F8-BD49A13EFF49";

        private const int ConfigFileLength = 75;
        private const int ProgramSlots = 16;
        private const int PackageCount = 15;
        private const int PackageLength = 6;
        private const int Fb4HLength = PackageCount * PackageLength + 3;
        private const double WindowsPerMinute = 15.0;

        public dynamic Parse(string characteristicUuid, byte[] data)
        {
            if (data == null)
                throw new AnswerParserException("No value for characteristic " + characteristicUuid);

            if (Is(characteristicUuid, BatteryLevel))
                return ParseBatteryLevel(data);
            if (Is(characteristicUuid, FirmwareRevision) || Is(characteristicUuid, HiId) || Is(characteristicUuid, PartnerHiId))
                return Encoding.UTF8.GetString(data).TrimEnd('\0');
            if (Is(characteristicUuid, Ear))
                return FirstByte(data, characteristicUuid);
            if (Is(characteristicUuid, ConfigFileUuid))
                return ParseConfigFile(data);
            if (Is(characteristicUuid, Fb4HUuid))
                return ParseFb4H(data);
            if (Is(characteristicUuid, ActiveProgramInfoManager.CharacteristicUuid))
                return new ActiveProgramInfo { UserControl = new UserControl { CurrentProgram = FirstByte(data, characteristicUuid) } };

            throw new AnswerParserException("No parser for characteristic " + characteristicUuid);
        }

        private static bool Is(string uuid, string knownUuid)
        {
            return string.Equals(uuid, knownUuid, StringComparison.OrdinalIgnoreCase);
        }

        private static int FirstByte(byte[] data, string uuid)
        {
            if (data.Length == 0)
                throw new AnswerParserException("Empty value for characteristic " + uuid);
            return data[0];
        }

        private static int ParseBatteryLevel(byte[] data)
        {
            if (data.Length != 1 || data[0] > 100)
                throw new AnswerParserException("Invalid battery level: " + BitConverter.ToString(data));
            return data[0];
        }

        private static ConfigFile ParseConfigFile(byte[] data)
        {
            if (data.Length != ConfigFileLength)
                throw new AnswerParserException($"Config file has {data.Length} bytes instead of {ConfigFileLength}");

            var labels = new byte[ProgramSlots];
            Array.Copy(data, 1, labels, 0, ProgramSlots);
            return new ConfigFile
            {
                Aad = (data[0] & 0x01) != 0,
                OwnVoiceDetectionTraining = (data[0] & 0x02) != 0,
                ProgramNameLabels = labels
            };
        }

        private static List<Fb4HPackage> ParseFb4H(byte[] data)
        {
            if (data.Length != Fb4HLength)
                throw new AnswerParserException($"Fb4H data has {data.Length} bytes instead of {Fb4HLength}");

            var timerStart = PackageCount * PackageLength;
            var operationTimer = data[timerStart] | data[timerStart + 1] << 8 | data[timerStart + 2] << 16;
            var packages = new List<Fb4HPackage>();
            for (var i = 0; i < PackageCount; i++)
            {
                var p = i * PackageLength;
                packages.Add(new Fb4HPackage
                {
                    LevelMean = data[p],
                    LevelMax = data[p + 1],
                    Wind = (data[p + 2] >> 4) / WindowsPerMinute,
                    OwnVoiceRaw = data[p + 2] & 0x0F,
                    Class1Raw = data[p + 3] >> 4,
                    Class2Raw = data[p + 3] & 0x0F,
                    Class3Raw = data[p + 4] >> 4,
                    Class4Raw = data[p + 4] & 0x0F,
                    Class5Raw = data[p + 5] >> 4,
                    Class6Raw = data[p + 5] & 0x0F,
                    OperationTimeCounter = operationTimer - (PackageCount - 1 - i)
                });
            }
            return packages;
        }
    }
}
