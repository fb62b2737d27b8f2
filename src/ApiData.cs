/*
 * Serializable data shapes exchanged with the backend: response classes that parsed JSON fills,
 * and request bodies whose public fields become the JSON sent. The request bodies derive from
 * RequestBody, whose one ToJson covers every subclass. The login and registration bodies build on
 * LoginUser, so email and password are declared once. MessageDataSave stands outside that
 * hierarchy and has no ToJson of its own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The bodies that APIHandler, TeacherRegistrationUI and the dashboards send to and read from the
// backend, built on the lecture data classes in GetLectures.cs.

[Serializable]
public class ClassInfo : ClassData { }

/// <summary>
/// Has the same fields as ClassInfo, all from ClassData; ClassesResponse lists these, while
/// SchoolData and School list ClassInfo.
/// </summary>
[Serializable]
public class SchoolClass : ClassData { }

[Serializable]
public class SchoolData
{
    public List<ClassInfo> classes;
}

[Serializable]
public class UserData : TeacherDatas
{
    public SchoolData school_data;
}

[Serializable]
public class LoginResponse
{
    public string token;
    public UserData user;
}

[Serializable]
public class School
{
    public string school_name;
    public string school_code;
    public List<ClassInfo> classes;
}

[Serializable]
public class SchoolsResponse
{
    /// <summary>
    /// The school list comes wrapped in a field named data.
    /// </summary>
    public List<School> data;
}

[Serializable]
public class ClassesResponse
{
    public List<SchoolClass> school_classes;
}

[Serializable]
public class MyResponseData
{
    public string error;
    public LectureData ongoing_lecture;
}

/// <summary>
/// Sent with JsonUtility.ToJson, so it is plain public fields.
/// </summary>
[Serializable]
public class MessageDataSave
{
    public string title;
    public int class_id;
    public int user_id;
    public string description;

    public MessageDataSave(string title, int class_id, int user_id, string description)
    {
        this.title = title;
        this.class_id = class_id;
        this.user_id = user_id;
        this.description = description;
    }
}

[Serializable]
public abstract class RequestBody
{
    /// <summary>
    /// JsonUtility.ToJson writes the object's runtime type, inherited public fields included, so
    /// this one method serves every body; new LoginUserForceFully(e, p, true).ToJson() carries
    /// email, password and force.
    /// </summary>
    public string ToJson()
    {
        return JsonUtility.ToJson(this);
    }
}

[Serializable]
public class ForgotPassword : RequestBody
{
    public string email;

    public ForgotPassword(string email)
    {
        this.email = email;
    }
}

[Serializable]
public class LoginUser : RequestBody
{
    public string email;
    public string password;

    public LoginUser(string email, string password)
    {
        this.email = email;
        this.password = password;
    }
}

[Serializable]
public class LoginUserForceFully : LoginUser
{
    public bool force;

    public LoginUserForceFully(string email, string password, bool force) : base(email, password)
    {
        this.force = force;
    }
}

/// <summary>
/// User and TeacherUser add their registration fields to LoginUser's email and password; their
/// constructors take email and password second and third, not first.
/// </summary>
[Serializable]
public class User : LoginUser
{
    public string name;
    public string role;
    public string enrollment_number;
    public string school_code;

    public User(string name, string email, string password, string role, string enrollment_number, string school_code) : base(email, password)
    {
        this.name = name;
        this.role = role;
        this.enrollment_number = enrollment_number;
        this.school_code = school_code;
    }
}

[Serializable]
public class TeacherUser : LoginUser
{
    public string name;
    public string role;
    public string school_code;
    /// <summary>
    /// The ticked class ids, comma separated.
    /// </summary>
    public string classes;

    public TeacherUser(string name, string email, string password, string role, string school_code, string classes) : base(email, password)
    {
        this.name = name;
        this.role = role;
        this.school_code = school_code;
        this.classes = classes;
    }
}

[Serializable]
public class UpdateClass : RequestBody
{
    public int user_id;
    /// <summary>
    /// class_ids goes out as a JSON number array, e.g. [3,7], unlike TeacherUser.classes, which is
    /// one comma-separated string.
    /// </summary>
    public int[] class_ids;

    public UpdateClass(int user_id, int[] class_ids)
    {
        this.user_id = user_id;
        this.class_ids = class_ids;
    }
}

[Serializable]
public class UpdateJson : RequestBody
{
    public int user_id;
    public string description;

    public UpdateJson(int user_id, string description)
    {
        this.user_id = user_id;
        this.description = description;
    }
}
