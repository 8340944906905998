/*
 * Fills the assigned UI Text with a fixed multi-line sample string when the component starts.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class scriptTexttest : MonoBehaviour
{
    public Text bubbleText;
    void Start()
    {
        bubbleText.text = "☺☻♥♦♣♠•◘○◙♂♀♪♫☼►◄↕‼▬↨↑↓→←\n∟↔▲▼!#$%&'()*+,-./0123456789:;<=>?@\nABCDEFGHIJKLMNOPQRSTUVWXYZ\n`abcdefghijklmnopqrstuvwxyz\nîìÄÅÉæÆôöòûùÿÖÜ \n ¢£¥ƒáíóúñÑªº¿¬½¼¡«»░▒▓\n │┤╣║╗┐└┴┬├─┼╚╔╩╦╣║╗•§©®¶\nThanks for using fonts from Sampleworks2015©.";
    }

}
