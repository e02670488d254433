/*
 * Frames and unframes the dog-fight byte protocol. A fragment is the begin marker 27,6, a type
 * byte, text parts separated by 27,3, and the end marker 27,4; GetCommand and GetXmlList build
 * such fragments. Append buffers incoming bytes, and ProcessIncData cuts out each complete
 * fragment. ProcessFragment splits that fragment into strings and turns it into a command, or into
 * a list of games or players, which it passes to the handler given at construction. Bytes after
 * the last end marker stay buffered for the next Append.
 */
using System;
using System.Collections.Generic;
using Pixel.Server.Utils;

namespace Pixel.Server.Clients.DogFight
{
    public class DogFightDataStream
    {
        public static byte[] FragmentBegin = new byte[] {27, 6};
        public static byte[] FragmentEnd = new byte[] { 27, 4 };
        public static byte[] FragmentSplit = new byte[] { 27, 3 };

        private DogFightDataEventHandler dataHandler;

        /// <summary>
        /// The value is the byte right after the begin marker. Data (0) has no case in
        /// ProcessFragment, so fragments of that type are dropped.
        /// </summary>
        public enum DataFragmentType : byte
        {
            Command = 1,
            XmlList = 2,

            Data = 0,
        }
        
        public DogFightDataStream(DogFightDataEventHandler dataEventHandler)
        {
            dataHandler = dataEventHandler; 
        }

        /// <summary>
        /// Skips the type byte at index 0 and returns the text between separators plus the text
        /// after the last one; for example, 1,'a',27,3,'b' gives "a" and "b". With no separator the
        /// result is empty, so the caller drops the fragment.
        /// </summary>
        private string[] FragmentStringSplit(byte[] fragData)
        {
            int dataStartIndex = 1;
            List<string> strData = new List<string>();
            int nextFragIndex = FindFragmentIndex(fragData, DogFightDataStream.FragmentSplit, dataStartIndex);

            int lastFragCopyIndex = 0;
            while (nextFragIndex >= 0)
            {
                lastFragCopyIndex = nextFragIndex;

                byte[] fragDataPart = new byte[nextFragIndex - dataStartIndex];
                Array.Copy(fragData, dataStartIndex, fragDataPart, 0, fragDataPart.Length);
                strData.Add(Conv.ByteArrayToString(fragDataPart));

                dataStartIndex = nextFragIndex + DogFightDataStream.FragmentSplit.Length;
                nextFragIndex = FindFragmentIndex(fragData, DogFightDataStream.FragmentSplit, dataStartIndex);
            }

            if (lastFragCopyIndex > 0)
            {
                // The tail starts two bytes past the last separator and runs to the end of the
                // fragment. An empty tail adds no string, so 1,'a',27,3 gives only "a".
                int lastFragDataLength = fragData.Length - (lastFragCopyIndex + DogFightDataStream.FragmentEnd.Length);

                if (lastFragDataLength > 0)
                {
                    int lastFragDataStartIndex = lastFragCopyIndex + DogFightDataStream.FragmentEnd.Length;

                    byte[] lastFragData = new byte[lastFragDataLength];
                    Array.Copy(fragData, lastFragDataStartIndex, lastFragData, 0, lastFragDataLength);

                    strData.Add(Conv.ByteArrayToString(lastFragData));
                }
            }
            return strData.ToArray();
        }

        private void ProcessFragment(byte[] fragData)
        {
            // A begin marker followed directly by the end marker produces an empty fragment, which
            // is ignored.
            if (fragData.Length == 0) { return; }

            DataFragmentType fragType = (DataFragmentType)fragData[0];
            switch (fragType)
            {
                case DataFragmentType.Command:
                    string[] cmdStrData = FragmentStringSplit(fragData);
                    if (cmdStrData.Length == 0) { return; }
                    string commandName = cmdStrData[0];

                    string commandArgs = "";
                    // A command with no argument text gets an empty Args string.
                    if (cmdStrData.Length > 1) { commandArgs = cmdStrData[1]; }

                    Data_Command dataCmd;
                    dataCmd.Name = commandName;
                    dataCmd.Args = commandArgs;

                    dataHandler(new DogFightDataEventArgs(fragType, null, dataCmd));
                    break;

                case DataFragmentType.XmlList:
                    string[] xmlListStrData = FragmentStringSplit(fragData);
                    // A list needs both a name and XML text, and names other than the two below
                    // raise nothing.
                    if (xmlListStrData.Length < 2) { return; }
                    string dataName = xmlListStrData[0];
                    switch (dataName)
                    {
                        case "games":
                            object[] dataArr = XmlData.ListFromXml(typeof(Data.Game), xmlListStrData[1]);
                            dataHandler(new DogFightDataEventArgs(fragType, null, dataArr,typeof(Data.Game)));
                            break;
                        case "GamePlayers":
                            dataHandler(new DogFightDataEventArgs(fragType, null, XmlData.ListFromXml(typeof(Data.Player), xmlListStrData[1]), typeof(Data.Player)));
                            break;
                    }
                    break;
            }
        }

        private bool CompFragAtIndex(byte[] src, byte[] frag, int index)
        {
            // Requires at least two bytes from index onward, which the two-byte markers need; a
            // match must equal every marker byte in order.
            if (src.Length <= index + 1) { return false; }
            int fragIndex = 0;
            for (int i = index; i < index + frag.Length; i++) 
            {
                if (frag[fragIndex] != src[i]) { return false; }
                fragIndex++;
            }
            return true;
        }
        private bool CompFragAtIndex(List<byte> src, byte[] frag, int index)
        {
            if (src.Count <= index + 1) { return false; }
            int fragIndex = 0;
            for (int i = index; i < index + frag.Length; i++)
            {
                if (frag[fragIndex] != src[i]) { return false; }
                fragIndex++;
            }
            return true;
        }

        private int FindFragmentIndex(byte[] src, byte[] frag, int startIndex)
        {    
            for (int o = startIndex; o < src.Length; o++)
            {
                if (CompFragAtIndex(src, frag, o)) 
                {
                    return o;
                }
            }
            return -1;
        }
        private int FindFragmentIndex(List<byte> src, byte[] frag)
        {
            return FindFragmentIndex(src, frag, 0);
        }
        private int FindFragmentIndex(List<byte> src, byte[] frag, int startIndex)
        {
            for (int o = startIndex; o < src.Count; o++)
            {
                if (CompFragAtIndex(src, frag, o))
                {
                    return o;
                }
            }
            return -1;
        }

        /// <summary>
        /// Holds received bytes that are not yet part of a complete fragment.
        /// </summary>
        List<byte> data = new List<byte>();
        private void ProcessIncData()
        {
            // Finds the first end marker. The bytes before it, minus the first two (taken to be
            // the begin marker), form the fragment, and everything through the end marker is
            // removed. For example, 27,6,1,'a',27,3,'b',27,4 finds the end at 7, passes
            // 1,'a',27,3,'b', and empties the buffer.
            int fragEndIndex = FindFragmentIndex(data, DogFightDataStream.FragmentEnd);

            while (fragEndIndex > 0)
            {
                byte[] fragData = fragEndIndex > 2 ? data.GetRange(2, fragEndIndex - 2).ToArray() : new byte[0];
                data.RemoveRange(0, fragEndIndex + DogFightDataStream.FragmentEnd.Length);

                ProcessFragment(fragData);

                fragEndIndex = FindFragmentIndex(data, DogFightDataStream.FragmentEnd);
            }
        }

        public void Append(byte[] data)
        {
            this.data.AddRange(data);
            ProcessIncData();
        }

        /// <summary>
        /// Uses the same framing as GetCommand with type 2, and puts the list name first;
        /// ProcessFragment matches that name against "games" and "GamePlayers".
        /// </summary>
        public byte[] GetXmlList(string xmlStr, string dataName)
        {
            /*
                FragmentBegin
                fragBytes[2] = 2 - xml list
                fragByes[3..n] = listName
                FragmentSplit
                fragBytes[FragSplitIndex+2...] = xmlStr
                FragmentEnd
             */
            List<byte> res = new List<byte>();
            res.AddRange(DogFightDataStream.FragmentBegin);
            res.Add((byte)DogFightDataStream.DataFragmentType.XmlList);
            res.AddRange(Conv.StringToByteArray(dataName));
            res.AddRange(DogFightDataStream.FragmentSplit);
            res.AddRange(Conv.StringToByteArray(xmlStr));
            res.AddRange(DogFightDataStream.FragmentEnd);

            return res.ToArray();
        }

        /// <summary>
        /// Texts are not escaped, so the receiver splits the fragment at the first end marker and
        /// at every separator. A name must therefore contain no 27,3 pair, and neither text may
        /// contain 27,4.
        /// </summary>
        public byte[] GetCommand(string commandName, string commandArgs)
        {
            /*
                FragmentBegin
                fragBytes[2] = 1 - command
                fragByes[3..n] = CommandName
                FragmentSplit
                fragBytes[FragSplitIndex+2...] = commandArgs
                FragmentEnd
             */

            List<byte> res = new List<byte>(commandName.Length + commandArgs.Length + 6);
            res.AddRange(DogFightDataStream.FragmentBegin);
            res.Add((byte)DogFightDataStream.DataFragmentType.Command);
            res.AddRange(Conv.StringToByteArray(commandName));
            res.AddRange(DogFightDataStream.FragmentSplit);
            res.AddRange(Conv.StringToByteArray(commandArgs));
            res.AddRange(DogFightDataStream.FragmentEnd);

            return res.ToArray();
        }

        public struct Data_Command
        {
            public string Name;
            public string Args;
        }
    }
}
