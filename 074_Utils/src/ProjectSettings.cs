/*
 * Four sealed generic pairs each keep two values, given once to the constructor and exposed
 * through get-only properties. Each overrides Equals, GetHashCode and ToString, so two instances
 * with equal members compare equal, hash alike and print as "{ name = value, name = value }". The
 * classes differ only in member names and hash seed, so a change to the pattern usually belongs in
 * all four.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace PRIRORA.UtilsLib
{
/// <summary>
/// The members can't be reassigned after construction, which keeps the hash stable for use as a
/// dictionary or set key as long as the member values themselves don't change.
/// </summary>
internal sealed class ProjectSettings<T0, T1> {
    public ProjectSettings(T0 first, T1 second) {
        isValid = first;
        sequenceNumbers = second;
    }

    public T0 isValid {
        get;
    }

    public T1 sequenceNumbers {
        get;
    }

    public override Boolean Equals(Object value) {
        ProjectSettings<T0, T1> e = value as ProjectSettings<T0, T1>;

        // The as cast gives null for a null argument or any other type, so those compare unequal;
        // members are compared with their types' default comparers, which accept null members.
        return (e != null)
            && EqualityComparer<T0>.Default.Equals(isValid, e.isValid)
            && EqualityComparer<T1>.Default.Equals(sequenceNumbers, e.sequenceNumbers);
    }

    public override int GetHashCode() {
        // The seed is multiplied, the first member's hash added, the sum multiplied again and the
        // second hash added, so swapping the two values usually changes the result.
        return unchecked((-1932084327 * -1521134295)
            + EqualityComparer<T0>.Default.GetHashCode(isValid)) * -1521134295
            + EqualityComparer<T1>.Default.GetHashCode(sequenceNumbers);
    }

    public override String ToString() {
        // Doubled braces print as literal braces and the null provider formats with the current
        // culture; for 3 and true this gives "{ isValid = 3, sequenceNumbers = True }".
        return String.Format(null, "{{ isValid = {0}, sequenceNumbers = {1} }}", isValid, sequenceNumbers);
    }
}
    
/// <summary>
/// Each pair class has its own seed, so pairs of different classes holding equal values tend to
/// hash apart.
/// </summary>
internal sealed class AssistantToken<T0, T1> {
    public AssistantToken(T0 first, T1 second) {
        sequenceNumber = first;
        rotatedFileStatus = second;
    }

    public T0 sequenceNumber {
        get;
    }

    public T1 rotatedFileStatus {
        get;
    }

    public override Boolean Equals(Object value) {
        AssistantToken<T0, T1> e = value as AssistantToken<T0, T1>;

        return (e != null)
            && EqualityComparer<T0>.Default.Equals(sequenceNumber, e.sequenceNumber)
            && EqualityComparer<T1>.Default.Equals(rotatedFileStatus, e.rotatedFileStatus);
    }

    public override int GetHashCode() {
        return unchecked((1867341365 * -1521134295)
            + EqualityComparer<T0>.Default.GetHashCode(sequenceNumber)) * -1521134295
            + EqualityComparer<T1>.Default.GetHashCode(rotatedFileStatus);
    }

    public override String ToString() {
        return String.Format(null, "{{ sequenceNumber = {0}, rotatedFileStatus = {1} }}", sequenceNumber, rotatedFileStatus);
    }
}
    
internal sealed class ConfigEventArgs<T0, T1> {
    public ConfigEventArgs(T0 first, T1 second) {
        readEvent = first;
        fs = second;
    }

    public T0 readEvent {
        get;
    }

    public T1 fs {
        get;
    }

    public override Boolean Equals(Object value) {
        ConfigEventArgs<T0, T1> e = value as ConfigEventArgs<T0, T1>;

        return (e != null)
            && EqualityComparer<T0>.Default.Equals(readEvent, e.readEvent)
            && EqualityComparer<T1>.Default.Equals(fs, e.fs);
    }

    public override int GetHashCode() {
        return unchecked((1205693543 * -1521134295)
            + EqualityComparer<T0>.Default.GetHashCode(readEvent)) * -1521134295
            + EqualityComparer<T1>.Default.GetHashCode(fs);
    }

    public override String ToString() {
        return String.Format(null, "{{ readEvent = {0}, fs = {1} }}", readEvent, fs);
    }
}
    
internal sealed class StubToken<T0, T1> {
    public StubToken(T0 first, T1 second) {
        id = first;
        attribute = second;
    }

    public T0 id {
        get;
    }

    public T1 attribute {
        get;
    }

    public override Boolean Equals(Object value) {
        StubToken<T0, T1> e = value as StubToken<T0, T1>;

        return (e != null)
            && EqualityComparer<T0>.Default.Equals(id, e.id)
            && EqualityComparer<T1>.Default.Equals(attribute, e.attribute);
    }

    public override int GetHashCode() {
        return unchecked((659843321 * -1521134295)
            + EqualityComparer<T0>.Default.GetHashCode(id)) * -1521134295
            + EqualityComparer<T1>.Default.GetHashCode(attribute);
    }

    public override String ToString() {
        // A null member prints as an empty string, so id "a" with a null attribute gives "{ id =
        // a, attribute =  }".
        return String.Format(null, "{{ id = {0}, attribute = {1} }}", id, attribute);
    }
}
}
