using TMPro;
using UnityEngine;

[System.Serializable]
public class ClassesName    //TO EXTRACT THE CLASS NAME FROM GET REQUEST
{

    public int id;
    public string class_number;
    public string created_at;
    public string updated_at;
}


[System.Serializable]
public class ClassesArrayWrapper
{
    public ClassesName[] classesName;
}

[System.Serializable]
public class ClassesNames    //TO SET OR POST CLASS NAME 
{

    public int class_number;
}
