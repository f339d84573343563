/*
 * Builds a 24-character machine code from the first processor's ProcessorId and the C: drive
 * volume serial number, both read through WMI. The class also holds integer and character arrays
 * and a fill routine that the code generation does not use.
 */
using System.Management;
using System.Windows;

namespace soldavik.Utils
{
    public class MachineIdUtil
    {
        public static string getMNum()
        {
            // If no processor reports an id, cpu is null and the concatenation leaves just the
            // volume serial. A failed WMI query throws to the caller.
            string mCodeValue = getCpu() + GetDiskVolumeSerialNumber();

            // Short codes are right-padded with '0' and long ones are cut, so an 18-character
            // concatenation gets six zeros and a 30-character one loses its last six.
            string mID = mCodeValue.PadRight(24, '0').Substring(0, 24);

            return mID;
        }

        public int[] intCode = new int[127];     

        public int[] intNumber = new int[25];    

        public char[] Charcode = new char[25];

        public void setIntCode()                  
        {
            // Index 0 keeps 0, and the rest cycle through 1 to 8 and back to 0: intCode[9] is 0
            // and intCode[10] is 1.
            for (int i = 1; i < intCode.Length; i++)
            {
                intCode[i] = i % 9;
            }
        }
        
        /// <summary>
        /// 获取C盘卷序列号
        /// </summary>
        /// <returns></returns>
        public static string GetDiskVolumeSerialNumber()
        {
            //construct management object using disk logicaldisk
           ManagementObject disk = new ManagementObject(@"win32_logicaldisk.deviceid=""c:""");
            // get disk properties
            disk.Get();

            // get logicaldisk volume serial number
            return disk.GetPropertyValue("VolumeSerialNumber").ToString();
        }
      
        public static string getCpu()
        {

           
              string cpu = null;
             
            ManagementClass mc = new ManagementClass("win32_Processor");

              ManagementObjectCollection cpus = mc.GetInstances();

             // Only the first processor instance is read.
             foreach ( ManagementObject mo in cpus)
              {

                  cpu = mo.Properties["Processorid"].Value?.ToString();

                  break;

              }
              return cpu;

          }
    }

}
