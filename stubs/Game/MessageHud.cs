// Stand-in for the game's MessageHud: messages on the screen, printed to standard output.
using UnityEngine;

public partial class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text) => System.Console.WriteLine("[Message] " + Localization.instance.Localize(text));
}
