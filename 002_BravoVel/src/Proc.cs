/// <summary>A running process found by ProcessChecker.</summary>
public class Proc
{
    public int pid;
    public string name;

    public Proc(int pid, string name)
    {
        this.pid = pid;
        this.name = name;
    }
}
