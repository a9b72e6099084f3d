/*
 * Shows its children once the first current hero training task has finished. Refresh hides them,
 * reads that task's remaining time, and shows them if the time is already up. Update counts the
 * time down by frame time and calls Refresh when it reaches zero.
 */
using UnityEngine;
using LanviMex.Utils;
using System.Collections.Generic;
using static DorvaDex.AbstractManagers;

public class HeroTrainingCompleteNotification : MonoBehaviour
{
    bool _trainingPending = false;
    float _trainingTimeRemaining = 0;

    void Awake()
    {
        _trainingPending = false;
        _trainingTimeRemaining = 0;
        Refresh();
    }

    void Update()
    {
        if(_trainingTimeRemaining > 0 && _trainingTimeRemaining > 0)
        {
            _trainingTimeRemaining -= Time.deltaTime;

            if(_trainingTimeRemaining <= 0)
            {
                Refresh();
            }
        }
    }

    public void Refresh()
    {
        transform.SetChildrenActive(false);
        List<ServiceUserTaskData> trainings = Managers.HeroTraining.GetCurrentTrainingTasks();

        if(trainings.Count > 0)
        {
            _trainingPending = true;
            // Only the first task's end time is tracked.
            _trainingTimeRemaining = trainings[0].EndTime - GameTime.seconds;

            if(_trainingPending && _trainingTimeRemaining <= 0)
            {
                transform.SetChildrenActive(true);
            }
        }
    }
}
