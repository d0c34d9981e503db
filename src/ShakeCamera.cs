/*
 * Moves the object's local position randomly in x and y for a set time, then puts it back. A
 * shared counter lets shakes overlap, and every shake returns to the position saved when the first
 * one began.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShakeCamera : MonoBehaviour
{
    private Vector3 originPos;
    private int shaking; //진행 중인 흔들림 수
    [SerializeField]
    private float amout; //흔들림 세기
    [SerializeField]
    private float duration; //흔들림 발생 시간

    public void ShakeStart()
    {
        if (shaking++ == 0) originPos = transform.localPosition; //흔들리는 중이면 원래 위치를 유지
        StartCoroutine(Shake(amout, duration)); //코루틴 함수 호출
    }
    public IEnumerator Shake(float _amount, float _duration)
    {
        float timer = 0;
        // Because the test is <=, a duration of 0 still runs the loop body for one frame.
        while (timer <= _duration) //duration 시간만큼만 반복문 반복
        {
            //Camera 위치를 화면 중심 기준으로 x,y 좌표에 amount 값 만큼 랜덤 조정 
            transform.localPosition = (Vector3)Random.insideUnitCircle * _amount + originPos;
            timer += Time.deltaTime;
            yield return null;
        }
        transform.localPosition = originPos; //Camera 원래 위치 값으로 초기화
        shaking--;
    }
}
