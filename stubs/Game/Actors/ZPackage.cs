// Stand-in for the game's ZPackage: a small binary writer and reader for save records.
using System.IO;

public class ZPackage
{
    private readonly MemoryStream m_stream;
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage()
    {
        m_stream = new MemoryStream();
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(byte[] data)
        : this()
    {
        m_writer.Write(data);
        m_stream.Position = 0;
    }

    public void Write(string data)
    {
        m_writer.Write(data ?? "");
    }

    public void Write(int data)
    {
        m_writer.Write(data);
    }

    public void Write(float data)
    {
        m_writer.Write(data);
    }

    public void Write(long data)
    {
        m_writer.Write(data);
    }

    public string ReadString()
    {
        return m_reader.ReadString();
    }

    public int ReadInt()
    {
        return m_reader.ReadInt32();
    }

    public float ReadSingle()
    {
        return m_reader.ReadSingle();
    }

    public long ReadLong()
    {
        return m_reader.ReadInt64();
    }

    public byte[] GetArray()
    {
        m_writer.Flush();
        return m_stream.ToArray();
    }
}
