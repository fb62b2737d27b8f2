using TMPro;
using ElroRio;
using UnityEngine;
using UnityEngine.UI;
