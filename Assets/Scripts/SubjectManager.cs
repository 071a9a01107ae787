/*
 * Keeps the session's subjects in a dictionary keyed by Id so other scenes can look them up, and
 * clears each one when the application quits.
 */
using System.Collections.Generic;
using UnityEngine;

public class SubjectManager : SingletonWithMono<SubjectManager>
{
    private Dictionary<string, Subject> subjects = new();

    private void OnApplicationQuit()
    {
        foreach (Subject s in subjects.Values)
        {
            s.Clear();
        }
    }

    public void AddSubject(Subject subject)
    {
        // Dictionary.Add throws on a duplicate id.
        subjects.Add(subject.Id, subject);
    }

    public void RemoveSubject(string subjectId)
    {
        // Throws KeyNotFoundException for an unknown id; check with HasSubject first.
        subjects[subjectId].Clear();
        subjects.Remove(subjectId);
    }

    public bool HasSubject(string subjectId)
    {
        return subjects.ContainsKey(subjectId);
    }

    public Subject GetSubject(string subjectId)
    {
        return subjects[subjectId];
    }

    public Dictionary<string, Subject> GetSubject()
    {
        // Returns the live dictionary, so changes made by callers affect this manager.
        return subjects;
    }

    public int GetSubjectCount()
    {
        return subjects.Count;
    }
}
