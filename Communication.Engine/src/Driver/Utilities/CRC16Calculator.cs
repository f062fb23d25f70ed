/*
 * Computes the standard CRC-16/MODBUS checksum (initial value 0xFFFF, reflected polynomial 0xA001)
 * one bit at a time. The 16-bit result is returned as two bytes with the low byte first, the order
 * SendCustomMessage appends them in.
 */
using System;

namespace Communication.Engine.Driver.Utilities
{
  public  class CRC16Calculator
    {
      private static int INITIAL_VALUE_CRC_CAL = 0xffff;
      private static int DIV_VALUE_CRC_CAL = 0xa001;

      public static byte[] calculate(byte[] buff)
      {
          int nXOR = INITIAL_VALUE_CRC_CAL;
          foreach (byte bytCurrent in buff)
          {
              // Masks the byte to the range 0 to 255 before it is folded into the low bits of the
              // register.
              int nByte = bytCurrent & 0x00ff;
              nXOR = nXOR ^ nByte;
              int nShiftBitCount = 0;
              while (nShiftBitCount < 8)
              {
                  // Each byte takes 8 shifts right, and when the bit shifted out is 1 the register
                  // is XORed with 0xA001.
                  if ((nXOR & 0x0001) == 0x0001)
                  {
                      nXOR = nXOR >> 1;
                      nShiftBitCount = nShiftBitCount + 1;
                      nXOR = nXOR ^ DIV_VALUE_CRC_CAL;
                  }
                  else
                  {
                      nXOR = nXOR >> 1;
                      nShiftBitCount = nShiftBitCount + 1;
                  }
              }
          }
          // An empty buffer skips the loop and returns FF FF, the unchanged initial value.
          byte[] bytRet = new byte[2];
          // The low byte goes first and the high byte second.
          bytRet[0] = Convert.ToByte(nXOR & 0xff);
          bytRet[1] = Convert.ToByte((nXOR >> 8) & 0xff);
          return bytRet;
      }
    }
}
