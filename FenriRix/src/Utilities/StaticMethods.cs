/*
 * Static helpers that list serial ports and check numeric user ids: a password check, a pro-user
 * test, and lookups across a UserData's primary and secondary ids.
 */
using Communication.Engine.Driver.DataStructures.PortInfoSerialization;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO.Ports;
using SerialPort = System.IO.Ports.SerialPort;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using FenriRix.Screens;
using FenriRix.Models;

namespace FenriRix.Utilities
{
    public static class StaticMethods
    {
        public static List<ComPort> GetComPorts()
        {
            var list = new List<ComPort>();
            var ports = SerialPort.GetPortNames();
            foreach (var port in ports)
            {
                // The port number is the first run of digits in the name, so "COM12" gives 12; a
                // name without digits makes int.Parse throw.
                list.Add(new ComPort(port, int.Parse(Regex.Match(port, @"\d+").Value)));
            }
            return list;
        }

        public static bool ValidateUserIdAndPassword(string userId, string passwordString)
        {
            if (userId.Length == 7)
            {
                // Seven-character ids get a leading zero so that both lengths split the same way.
                userId = "0" + userId;
            }
            if (userId.Length != 8)
            {
                return false;
            }
            int firstDigit;
            var firstDigitParsed = int.TryParse(userId.Substring(0, 1), out firstDigit);
            int middleDigits;
            var middleDigitsParsed = int.TryParse(userId.Substring(1, 2), out middleDigits);
            int lastDigits;
            // "01234567" splits into 0, 12 and 34567; any non-numeric part, or a non-numeric
            // password, returns false.
            var lastDigitsParsed = int.TryParse(userId.Substring(3, 5), out lastDigits);
            int temp;
            var tempParse = int.TryParse(passwordString, out temp);
            if (!(firstDigitParsed && middleDigitsParsed && lastDigitsParsed && tempParse)) return false;
            // The password must equal 999999999 minus 767 times the id reassembled as middle *
            // 10000 + last + first * 100.
            if (999999999 - (((middleDigits * 10000) + lastDigits + (firstDigit * 100)) * 767) == temp)
            {
                return true;
            }
            return false;
        }

        public static bool IsProUser(string userID)
        {
            // Empty ids and seven-character ids are never pro; a null id reaches TryParse as null,
            // which makes it return false.
            if (userID == "" || (userID != null && userID.Length == 7)) return false;
            int firstDigit;
            var firstDigitParsed = int.TryParse(userID?.Substring(0, 1), out firstDigit);
            if (!firstDigitParsed) return false;
            // Pro means a first digit of 1.
            if (firstDigit == 1)
                return true;
            else
                return false;
        }

        public static bool IsAnyUserPro(UserData users)
        {
            if (IsProUser(users.PrimaryUser))
                return true;

            foreach (var secondaryID in users.SecondaryUsers)
            {
                if (IsProUser(secondaryID))
                    return true;
            }
            return false;
        }

        public static bool IsUserRegistered(string userToVerify, UserData users)
        {
            // An exact, case-sensitive match against the primary id or any secondary id.
            if (userToVerify == users.PrimaryUser || users.SecondaryUserIDsToArray().Contains(userToVerify))
                return true;
            return false;
        }
    }
}
