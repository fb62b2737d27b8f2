using TMPro;
using UnityEngine;
using UnityEngine.UI;
