using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace TouchCenter
{
    /// <summary>
    /// Reads the icon groups (RT_GROUP_ICON) of a program's Win32 resources from the file's own
    /// bytes, so that it works the same wherever System.Drawing runs.
    /// </summary>
    public class IconExtractor
    {
        private const uint RT_ICON = 3;
        private const uint RT_GROUP_ICON = 14;

        private byte[] data;
        private int sections;
        private int sectionCount;
        private int resources;

        /// <summary>
        /// Each group's directory, in resource order.
        /// </summary>
        private List<byte[]> groups = new List<byte[]>();

        /// <summary>
        /// The images the groups name, by their RT_ICON id.
        /// </summary>
        private Dictionary<uint, byte[]> images = new Dictionary<uint, byte[]>();

        public IconExtractor(string fileName)
        {
            data = File.ReadAllBytes(fileName);
            int pe = data.Length < 64 ? -1 : BitConverter.ToInt32(data, 0x3C);
            if (pe < 0 || data[0] != 'M' || data[1] != 'Z' || pe + 24 > data.Length || BitConverter.ToUInt32(data, pe) != 0x00004550)
            {
                throw new InvalidDataException("不是程序文件！\r\nNot a program file!");
            }
            sectionCount = BitConverter.ToUInt16(data, pe + 6);
            int optional = pe + 24;
            sections = optional + BitConverter.ToUInt16(data, pe + 20);
            // The resource table is data directory 2; the directories start at 96 in PE32 and at
            // 112 in PE32+.
            int directories = optional + (BitConverter.ToUInt16(data, optional) == 0x20B ? 112 : 96);
            resources = Offset(BitConverter.ToUInt32(data, directories + 16));

            foreach (KeyValuePair<uint, byte[]> entry in Read(RT_ICON))
            {
                images[entry.Key] = entry.Value;
            }
            foreach (KeyValuePair<uint, byte[]> entry in Read(RT_GROUP_ICON))
            {
                groups.Add(entry.Value);
            }
            if (groups.Count == 0)
            {
                throw new InvalidDataException("程序中没有图标！\r\nThe program holds no icon!");
            }
        }

        /// <summary>
        /// The index-th icon group, with all its images.
        /// </summary>
        public Icon GetIcon(int index)
        {
            // A group entry is an .ico entry whose last field is the RT_ICON id (2 bytes) instead
            // of the image's offset (4 bytes).
            byte[] group = groups[index];
            int count = BitConverter.ToUInt16(group, 4);
            List<byte[]> parts = new List<byte[]>();
            for (int i = 0; i < count; i++)
            {
                parts.Add(images[BitConverter.ToUInt16(group, 6 + 14 * i + 12)]);
            }
            MemoryStream ico = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ico);
            writer.Write(group, 0, 6);
            int offset = 6 + 16 * count;
            for (int i = 0; i < count; i++)
            {
                writer.Write(group, 6 + 14 * i, 8);
                writer.Write(parts[i].Length);
                writer.Write(offset);
                offset += parts[i].Length;
            }
            foreach (byte[] part in parts)
            {
                writer.Write(part);
            }
            ico.Position = 0;
            return new Icon(ico);
        }

        /// <summary>
        /// One single-image icon for each image of icon, in order.
        /// </summary>
        public static Icon[] SplitIcon(Icon icon)
        {
            MemoryStream saved = new MemoryStream();
            icon.Save(saved);
            byte[] ico = saved.ToArray();
            Icon[] icons = new Icon[BitConverter.ToUInt16(ico, 4)];
            for (int i = 0; i < icons.Length; i++)
            {
                int entry = 6 + 16 * i;
                int size = BitConverter.ToInt32(ico, entry + 8);
                MemoryStream single = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(single);
                writer.Write(ico, 0, 4);
                writer.Write((ushort)1);
                writer.Write(ico, entry, 12);
                writer.Write(22);
                writer.Write(ico, BitConverter.ToInt32(ico, entry + 12), size);
                single.Position = 0;
                icons[i] = new Icon(single);
            }
            return icons;
        }

        /// <summary>
        /// The file offset of a relative virtual address, through the section table.
        /// </summary>
        private int Offset(uint rva)
        {
            for (int i = 0; i < sectionCount; i++)
            {
                int section = sections + 40 * i;
                uint address = BitConverter.ToUInt32(data, section + 12);
                uint size = Math.Max(BitConverter.ToUInt32(data, section + 8), BitConverter.ToUInt32(data, section + 16));
                if (rva >= address && rva < address + size)
                {
                    return (int)(rva - address + BitConverter.ToUInt32(data, section + 20));
                }
            }
            throw new InvalidDataException("程序中没有图标！\r\nThe program holds no icon!");
        }

        /// <summary>
        /// The resources of one type: each id (names count as 0) with the data of its first
        /// language.
        /// </summary>
        private List<KeyValuePair<uint, byte[]>> Read(uint type)
        {
            List<KeyValuePair<uint, byte[]>> found = new List<KeyValuePair<uint, byte[]>>();
            foreach (KeyValuePair<uint, int> kind in Entries(resources))
            {
                if (kind.Key != type)
                {
                    continue;
                }
                foreach (KeyValuePair<uint, int> name in Entries(kind.Value))
                {
                    foreach (KeyValuePair<uint, int> language in Entries(name.Value))
                    {
                        int leaf = language.Value;
                        byte[] bytes = new byte[BitConverter.ToUInt32(data, leaf + 4)];
                        Array.Copy(data, Offset(BitConverter.ToUInt32(data, leaf)), bytes, 0, bytes.Length);
                        found.Add(new KeyValuePair<uint, byte[]>(name.Key, bytes));
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// A resource directory's entries: each id (0 for a name) with the file offset it points
        /// to.
        /// </summary>
        private List<KeyValuePair<uint, int>> Entries(int directory)
        {
            List<KeyValuePair<uint, int>> entries = new List<KeyValuePair<uint, int>>();
            int count = BitConverter.ToUInt16(data, directory + 12) + BitConverter.ToUInt16(data, directory + 14);
            for (int i = 0; i < count; i++)
            {
                uint id = BitConverter.ToUInt32(data, directory + 16 + 8 * i);
                uint target = BitConverter.ToUInt32(data, directory + 20 + 8 * i) & 0x7FFFFFFF;
                entries.Add(new KeyValuePair<uint, int>((id & 0x80000000) != 0 ? 0 : id, resources + (int)target));
            }
            return entries;
        }
    }
}
