/*
 * Runs named actions as coroutines on a single instance, optionally after a delay, and optionally
 * repeating with that delay between calls. The tasks dictionary maps each name to its running
 * coroutine so a task can be cancelled or replaced by name. Awake must run before AddTask, and
 * disabling the component stops and forgets every task.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class TaskHandler : MonoBehaviour {

    private static TaskHandler instance;
    private Dictionary<string, IEnumerator> tasks;

    public static TaskHandler Instance {
        get {
            return instance;
        }
    }

    private void Awake() {
        instance = this;
        tasks = new Dictionary<string, IEnumerator>();
    }

    private void OnDisable() {
        StopAllCoroutines();
        if (tasks != null) {
            tasks.Clear();
        }
    }

    public void AddTask(Action invokeAction, string actionName, float withDelay = 0f, bool repeating = false) {

        // Reusing a name stops the earlier task first, so at most one coroutine is stored per
        // name.
        if (tasks.ContainsKey(actionName)) {
            CancelTask(actionName);
        }

        IEnumerator schedule;
        StartCoroutine(schedule = InvokeWithDelay(actionName, invokeAction, withDelay, repeating));
        tasks[actionName] = schedule;
    }

    public void CancelTask(string actionName) {

        if (tasks.ContainsKey(actionName)) {
            IEnumerator schedule = tasks[actionName];
            StopCoroutine(schedule);
            tasks.Remove(actionName);
        }
    }

    private IEnumerator InvokeWithDelay(string actionName, Action invokeAction, float withDelay, bool repeating = false) {
        IEnumerator self = null;
        do {
            yield return new WaitForSeconds(withDelay);
            // StartCoroutine runs this body up to its first yield before AddTask stores it, so the
            // coroutine looks itself up only after the first wait. The final check removes the
            // entry only if it still points at this coroutine, which keeps a replacement added
            // under the same name.
            if (self == null) {
                tasks.TryGetValue(actionName, out self);
            }
            invokeAction();
        }
        while (repeating);

        if (tasks.ContainsKey(actionName) && tasks[actionName] == self) {
            tasks.Remove(actionName);
        }
    }
}
