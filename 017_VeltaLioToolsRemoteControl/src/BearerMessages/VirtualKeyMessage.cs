/*
 * Keeps an ordered list of single-byte key codes and turns it into a body of one byte per key, in
 * the order the keys were added. The post and request messages hold one instance each and forward
 * AddKey, serialization and parsing to it.
 */
using VeltaLio.Tools.Messages;
using System;
using System.Collections.Generic;
using System.Text;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    class VirtualKeyMessage
    {
        private List<UINT_8> vkList = new List<UINT_8>();
        public VirtualKeyMessage()
        {
        }

        internal byte[] __GetBytes()
        {
            byte[] bytes = new byte[vkList.Count];
            for (int i = 0; i < bytes.Length; i++)
            {
                // Only the first byte of each UINT_8's Convert output is used, which gives exactly
                // one byte per key.
                bytes[i] = vkList[i].Convert()[0];
            }
            return bytes;
        }

        public void AddKey(byte key)
        {
            UINT_8 vk = new UINT_8();
            vk.Data = key;
            this.vkList.Add(vk); 
        }

        public byte[] GetKeyList()
        {
            return this.__GetBytes();
        }

        /// <summary>
        /// Parsing appends to the existing list without clearing it, so keys already held stay in
        /// front. A null array throws at data.Length.
        /// </summary>
        internal void __Parse(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                UINT_8 vk = new UINT_8();
                vk.Data = data[i];
                this.vkList.Add(vk);
            }
        }
    }
}
